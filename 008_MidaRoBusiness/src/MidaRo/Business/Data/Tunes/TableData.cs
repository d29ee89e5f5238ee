using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// The data of one table of a tune. Changes of its cells raise PropertyChanged for IsModified
    /// and IsDifferentFromReference; between BeginUpdate and EndUpdate they are held back, and
    /// EndUpdate raises one PropertyChanged with an empty name.
    /// </summary>
    public abstract class TableData : INotifyPropertyChanged
    {
        private int updateDepth;
        private bool changedDuringUpdate;

        internal TableData(EditableTuneData owner, TableBase table)
        {
            this.Owner = owner;
            this.Table = table;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<AxisChangedEventArgs> AxisChanged;

        public TableBase Table { get; private set; }

        public bool IsModified
        {
            get { return this.Cells.Any(c => c.IsModified); }
        }

        public bool IsDifferentFromReference
        {
            get { return this.Cells.Any(c => c.IsDifferentFromReference); }
        }

        internal EditableTuneData Owner { get; private set; }

        internal bool AllowUnsafeValues
        {
            get { return this.Owner.AllowUnsafeValues; }
        }

        /// <summary>
        /// The table's values, then the points of its axes.
        /// </summary>
        internal abstract IEnumerable<NumericCellData> Cells { get; }

        internal virtual IEnumerable<AxisCellData[]> Axes
        {
            get { return Enumerable.Empty<AxisCellData[]>(); }
        }

        public void BeginUpdate()
        {
            this.updateDepth++;
        }

        public void EndUpdate()
        {
            if (this.updateDepth == 0 || --this.updateDepth > 0 || !this.changedDuringUpdate)
                return;
            this.changedDuringUpdate = false;
            this.OnDataChanged();
            this.OnPropertyChanged(string.Empty);
            this.Owner.OnTableChanged();
        }

        /// <summary>
        /// A value table as a function of the axes (x, y), taken before its axes change.
        /// </summary>
        internal virtual Func<double, double, double> Snapshot()
        {
            return null;
        }

        /// <summary>
        /// Sets every value from the function at the table's (new) axis points.
        /// </summary>
        internal virtual void Resample(Func<double, double, double> function)
        {
        }

        internal void OnCellChanged()
        {
            if (this.updateDepth > 0)
            {
                this.changedDuringUpdate = true;
                return;
            }
            this.OnDataChanged();
            this.OnPropertyChanged(nameof(this.IsModified));
            this.OnPropertyChanged(nameof(this.IsDifferentFromReference));
            this.Owner.OnTableChanged();
        }

        internal void OnAxisChanged()
        {
            this.AxisChanged?.Invoke(this, new AxisChangedEventArgs());
        }

        internal void NotifyAllChanged()
        {
            foreach (NumericCellData cell in this.Cells)
                cell.NotifyReferenceChanged();
            this.OnDataChanged();
            this.OnPropertyChanged(string.Empty);
        }

        internal virtual void OnDataChanged()
        {
        }

        /// <summary>
        /// Turns values the user gave in the unit shown for the axis back into the axis's unit.
        /// </summary>
        internal static double[] FromDisplayUnit(float[] values, AxisCellData axisPoint)
        {
            var unit = axisPoint.Unit;
            return values.Select(v => unit.LocalizedUnit.ConvertValue(v, unit)).ToArray();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
