using System.ComponentModel;
using System.Globalization;

namespace MidaRo.Business.Data.Measurement
{
    /// <summary>
    /// A value kept in its original unit and shown in a target unit. Setting Value converts back
    /// into OriginalValue. Without both units the value is shown as it is.
    /// </summary>
    public class ConvertedValue : INotifyPropertyChanged
    {
        private double originalValue;

        public ConvertedValue()
        {
        }

        /// <summary>
        /// Shown in the unit the current unit set has for the unit's group.
        /// </summary>
        public ConvertedValue(MeasurementUnit unit, double value)
        {
            this.OriginalUnit = unit;
            this.TargetUnit = unit.LocalizedUnit;
            this.originalValue = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MeasurementUnit OriginalUnit { get; set; }

        public MeasurementUnit TargetUnit { get; set; }

        public string StringFormat { get; set; }

        public double OriginalValue
        {
            get { return this.originalValue; }
            set
            {
                this.originalValue = value;
                this.OnPropertyChanged(nameof(this.OriginalValue));
                this.OnPropertyChanged(nameof(this.Value));
            }
        }

        public double Value
        {
            get
            {
                if (this.OriginalUnit == null || this.TargetUnit == null)
                    return this.originalValue;
                return this.OriginalUnit.ConvertValue(this.originalValue, this.TargetUnit);
            }
            set
            {
                if (this.OriginalUnit == null || this.TargetUnit == null)
                    this.OriginalValue = value;
                else
                    this.OriginalValue = this.TargetUnit.ConvertValue(value, this.OriginalUnit);
            }
        }

        public static explicit operator float(ConvertedValue value)
        {
            return (float)value.Value;
        }

        /// <summary>
        /// The converted value in StringFormat, followed by the target unit's symbol if it has one.
        /// </summary>
        public override string ToString()
        {
            string text = this.Value.ToString(this.StringFormat, CultureInfo.CurrentCulture);
            string unit = this.TargetUnit?.ToString();
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
