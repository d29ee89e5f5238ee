using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A point of a table's axis. Tables on the same axis share its cells. Besides the number
    /// (through NumericCellData), the axis editor reads it as converted values: ScaledValue in the
    /// axis's own unit and Value shown in the user's unit. Each read gives a new ConvertedValue,
    /// so editing one changes nothing until the axis editor applies the axis.
    /// </summary>
    public class AxisCellData : NumericCellData
    {
        private readonly MeasurementUnit unit;
        private readonly string stringFormat;

        internal AxisCellData(NumericTable ownerTable, DataLayout layout, int index, MeasurementUnit unit, string stringFormat)
            : base(ownerTable, layout, index, false)
        {
            this.unit = unit;
            this.stringFormat = stringFormat;
        }

        public new ConvertedValue ScaledValue
        {
            get { return new ConvertedValue { OriginalUnit = this.unit, TargetUnit = this.unit, StringFormat = this.stringFormat, OriginalValue = this.Scaled }; }
        }

        public ConvertedValue Value
        {
            get { return new ConvertedValue { OriginalUnit = this.unit, TargetUnit = this.unit.LocalizedUnit, StringFormat = this.stringFormat, OriginalValue = this.Scaled }; }
        }

        internal MeasurementUnit Unit
        {
            get { return this.unit; }
        }
    }
}
