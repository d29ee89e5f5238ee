/*
 * Describes one numeric table of a model definition, reading its value range, units, labels,
 * formats and axis settings from the table element once, in the constructor. Units are looked up
 * by name with MeasurementUnit.GetByName, and an absent attribute is passed as the empty string.
 * The X-axis settings fall back to the generic axis attributes, so a one-axis table answers the
 * same under both names. Axis sharing is not stored but worked out on each query by scanning the
 * owning model's tables for others that name the same axis ID.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.ECU
{
    /// <summary>
    /// A table of numbers: values over one axis (the axis attributes) or over two (axisX and
    /// axisY). Units are named as MeasurementUnit registers them; a missing unit is "no unit".
    /// Tables whose axis attribute names the same axis share it.
    /// </summary>
    public class NumericTable : TableBase
    {
        private readonly ModelDefinition model;
        private readonly string axisXId;
        private readonly string axisYId;

        public NumericTable(XElement tableElement, ModelDefinition model)
            : base(tableElement)
        {
            this.model = model;
            this.ValueUnits = Unit(tableElement, "valueUnits");
            this.ValueLabel = (string)tableElement.Attribute("valueLabel");
            this.ValueStringFormat = (string)tableElement.Attribute("valueFormat");
            // Invariant culture makes a value such as 1.5 parse with a dot on any locale. The min
            // and max attributes are required, since float.Parse throws on a missing one.
            this.MinValue = float.Parse((string)tableElement.Attribute("min"), CultureInfo.InvariantCulture);
            this.MaxValue = float.Parse((string)tableElement.Attribute("max"), CultureInfo.InvariantCulture);

            this.AxisUnits = Unit(tableElement, "axisUnits");
            this.AxisLabel = (string)tableElement.Attribute("axisLabel");
            this.AxisEditable = (bool?)tableElement.Attribute("axisEditable") ?? false;
            this.VariableAxisSize = (bool?)tableElement.Attribute("variableAxisSize") ?? false;

            // A table over one axis keeps it as its X axis too.
            this.axisXId = (string)tableElement.Attribute("axisX") ?? (string)tableElement.Attribute("axis");
            // The test is on the attribute's presence, not its value, so axisXUnits="" gives the
            // no-unit lookup rather than AxisUnits.
            this.AxisXUnits = tableElement.Attribute("axisXUnits") != null ? Unit(tableElement, "axisXUnits") : this.AxisUnits;
            this.AxisXLabel = (string)tableElement.Attribute("axisXLabel") ?? this.AxisLabel;
            this.AxisXEditable = (bool?)tableElement.Attribute("axisXEditable") ?? this.AxisEditable;

            this.axisYId = (string)tableElement.Attribute("axisY");
            // Unlike the X axis, the Y-axis settings have no fallback to the generic axis
            // attributes.
            this.AxisYUnits = Unit(tableElement, "axisYUnits");
            this.AxisYLabel = (string)tableElement.Attribute("axisYLabel");
            this.AxisYStringFormat = (string)tableElement.Attribute("axisYFormat");
            this.AxisYEditable = (bool?)tableElement.Attribute("axisYEditable") ?? false;
        }

        public MeasurementUnit ValueUnits { get; private set; }

        public string ValueLabel { get; private set; }

        public string ValueStringFormat { get; private set; }

        public float MinValue { get; private set; }

        public float MaxValue { get; private set; }

        public MeasurementUnit AxisUnits { get; private set; }

        public string AxisLabel { get; private set; }

        public bool AxisEditable { get; private set; }

        public bool VariableAxisSize { get; private set; }

        public MeasurementUnit AxisXUnits { get; private set; }

        public string AxisXLabel { get; private set; }

        public bool AxisXEditable { get; private set; }

        public MeasurementUnit AxisYUnits { get; private set; }

        public string AxisYLabel { get; private set; }

        public string AxisYStringFormat { get; private set; }

        public bool AxisYEditable { get; private set; }

        public bool AxisXShared
        {
            // SharingTables never returns null, so Any is called directly, while the Y variant
            // below must allow for null.
            get { return this.AxisXSharedWithTables.Any(); }
        }

        public bool AxisYShared
        {
            // Comparing with true turns the null of a table without a Y axis into false.
            get { return this.AxisYSharedWithTables?.Any() == true; }
        }

        /// <summary>
        /// The other tables of the model on the same X axis; empty when none.
        /// </summary>
        public IEnumerable<NumericTable> AxisXSharedWithTables
        {
            get { return this.SharingTables(this.axisXId); }
        }

        /// <summary>
        /// Null for a table without a Y axis.
        /// </summary>
        public IEnumerable<NumericTable> AxisYSharedWithTables
        {
            get { return this.axisYId == null ? null : this.SharingTables(this.axisYId); }
        }

        private IEnumerable<NumericTable> SharingTables(string axisId)
        {
            if (axisId == null)
                return Enumerable.Empty<NumericTable>();
            // A match on either axis counts, so a table with axisX="A" shares it with another
            // whose axisY="A". The table itself is left out, and ToArray takes the model's tables
            // as they are at the time of the call.
            return this.model.Tables.OfType<NumericTable>().Where(t => t != this && (t.axisXId == axisId || t.axisYId == axisId)).ToArray();
        }

        private static MeasurementUnit Unit(XElement tableElement, string attribute)
        {
            return MeasurementUnit.GetByName((string)tableElement.Attribute(attribute) ?? string.Empty);
        }
    }
}
