using System;
using System.Collections.Generic;
using System.Globalization;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A number of the tune's calibration, kept as the raw value the ECU stores and shown scaled in
    /// the table's units. The value last saved and the reference value are raw too, so a cell
    /// counts as changed only when what would be written changes.
    /// </summary>
    public class NumericCellData : CellData
    {
        private readonly List<TableData> owners = new List<TableData>();
        private readonly DataLayout layout;
        private readonly int index;
        private readonly bool checkTableLimits;
        private int raw;
        private int savedRaw;
        private int referenceRaw;

        internal NumericCellData(NumericTable ownerTable, DataLayout layout, int index, bool checkTableLimits)
            : base(ownerTable)
        {
            this.layout = layout;
            this.index = index;
            this.checkTableLimits = checkTableLimits;
        }

        /// <summary>
        /// Setting a value outside the table's MinValue..MaxValue throws ArgumentOutOfRangeException
        /// unless the user allows unsafe values; one the ECU cannot store always throws.
        /// </summary>
        public float ScaledValue
        {
            get { return (float)this.layout.ToScaled(this.raw); }
            set
            {
                int newRaw = this.layout.ToRaw(value);
                double stored = this.layout.ToScaled(newRaw);
                double tolerance = Math.Abs(this.layout.Scale) / 1000.0;
                if (!this.layout.InRange(newRaw))
                    throw new ArgumentOutOfRangeException(nameof(value), value, string.Format(CultureInfo.CurrentCulture, "{0} cannot be stored in {1}.", value, this.OwnerTable.Name));
                if (this.checkTableLimits && !this.AllowUnsafeValues
                    && (stored < this.OwnerTable.MinValue - tolerance || stored > this.OwnerTable.MaxValue + tolerance))
                    throw new ArgumentOutOfRangeException(nameof(value), value, string.Format(CultureInfo.CurrentCulture, "{0} lies outside {1} .. {2}, the safe values of {3}.", value, this.OwnerTable.MinValue, this.OwnerTable.MaxValue, this.OwnerTable.Name));
                this.SetRaw(newRaw);
            }
        }

        public float ScaledReferenceValue
        {
            get { return (float)this.layout.ToScaled(this.referenceRaw); }
        }

        public override bool IsModified
        {
            get { return this.raw != this.savedRaw; }
        }

        public override bool IsDifferentFromReference
        {
            get { return this.raw != this.referenceRaw; }
        }

        internal double Scaled
        {
            get { return this.layout.ToScaled(this.raw); }
        }

        internal IList<TableData> Owners
        {
            get { return this.owners; }
        }

        public override void ResetToReference()
        {
            this.SetRaw(this.referenceRaw);
        }

        /// <summary>
        /// For values the editor computes (interpolation, rescaling): rounded to the nearest value
        /// the ECU can store, without the table's limits.
        /// </summary>
        internal void SetScaled(double value)
        {
            this.SetRaw(this.layout.Clamp(this.layout.ToRaw(value)));
        }

        internal bool InRange(double value)
        {
            return this.layout.InRange(this.layout.ToRaw(value));
        }

        internal void Load(byte[] data)
        {
            this.raw = this.layout.ReadRaw(data, this.index);
        }

        internal void Write(byte[] data)
        {
            this.layout.WriteRaw(data, this.index, this.raw);
        }

        internal void LoadReference(byte[] data)
        {
            this.referenceRaw = this.layout.ReadRaw(data, this.index);
        }

        internal void SetReference(double scaled)
        {
            this.referenceRaw = this.layout.Clamp(this.layout.ToRaw(scaled));
        }

        internal void MarkSaved()
        {
            this.savedRaw = this.raw;
            this.OnPropertyChanged(null);
        }

        internal void ResetToSaved()
        {
            this.SetRaw(this.savedRaw);
        }

        internal void NotifyReferenceChanged()
        {
            this.OnPropertyChanged(null);
        }

        private bool AllowUnsafeValues
        {
            get { return this.owners.Count > 0 && this.owners[0].AllowUnsafeValues; }
        }

        private void SetRaw(int newRaw)
        {
            if (newRaw == this.raw)
                return;
            this.raw = newRaw;
            this.OnPropertyChanged(null);
            foreach (TableData owner in this.owners)
                owner.OnCellChanged();
        }
    }
}
