/*
 * Wraps a MeasurementUnit for lists, adding a display text and a flag for whether it is the unit
 * the current MeasurementUnitSet holds for its group. Equality and hashing go by the wrapped unit,
 * so two wrappers of one unit count as the same item.
 */
using System;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class MeasurementUnitViewModel : IEquatable<MeasurementUnitViewModel>
    {
        #region Fields

        private MeasurementUnit measurementUnit;
        private readonly bool showDefault;

        #endregion

        #region Constructor

        public MeasurementUnitViewModel(MeasurementUnit measurementUnit, bool showDefault = true)
        {
            this.MeasurementUnit = measurementUnit;
            this.showDefault = showDefault;
        }

        #endregion

        #region Properties

        public MeasurementUnit MeasurementUnit
        {
            get { return this.measurementUnit; }
            private set { this.measurementUnit = value; }
        }

        public bool IsDefault
        {
            // Looked up at each read, so it follows changes to MeasurementUnitSet.Current made
            // after construction.
            get { return MeasurementUnitSet.Current[this.MeasurementUnit.Group].Equals(this.MeasurementUnit); }
        }

        public string LongText
        {
            get
            {
                // If ToString(true) gives "A", ToString(false) gives "B" and the unit is the set's
                // current one, the text is "A (B) (default)"; an empty second text drops the
                // parentheses.
                string result = this.MeasurementUnit.ToString(true);
                string format = this.MeasurementUnit.ToString(false);

                if (!string.IsNullOrEmpty(format))
                    result += string.Format(" ({0})", format);

                if (this.showDefault && this.IsDefault)
                    result += " (default)";

                return result;
            }
        }

        #endregion

        #region IEquatable implementation

        public bool Equals(MeasurementUnitViewModel other)
        {
            return this.MeasurementUnit.Equals(other.MeasurementUnit);
        }

        public override bool Equals(object obj)
        {
            var other = obj as MeasurementUnitViewModel;
            if (other != null)
                return this.Equals(other);

            // Falls back to object equality for anything that is not this view model, including
            // null.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.MeasurementUnit.GetHashCode();
        }

        #endregion
    }
}
