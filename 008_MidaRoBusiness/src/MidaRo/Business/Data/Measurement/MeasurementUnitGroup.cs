/*
 * Builds the static catalogue of unit groups and their units. RegisterStandardUnits runs from
 * MeasurementUnit's static constructor. It creates each group through NewGroup, which records the
 * group in the shared list, and each unit through NewUnit, which adds the unit to its group and to
 * MeasurementUnit's name registry. The static queries reach the list through AllGroups, which
 * reads MeasurementUnit.RegisteredUnits first so that registration has run before the list is
 * read.
 */
using System.Collections.Generic;
using System.Linq;

namespace MidaRo.Business.Data.Measurement
{
    /// <summary>
    /// Units that measure one quantity and so convert into each other. Each group's first unit is
    /// its base unit; a group of one unit (rpm, %) has nothing to choose.
    /// </summary>
    public class MeasurementUnitGroup
    {
        /// <summary>
        /// Only NewGroup adds to this list. Groups built directly with the constructor, as
        /// UnknownMeasurementUnit does, are therefore absent from ConvertibleUnitGroups and
        /// GetByID.
        /// </summary>
        private static readonly List<MeasurementUnitGroup> groups = new List<MeasurementUnitGroup>();
        /// <summary>
        /// Units are kept in insertion order. The first one added is the base unit, which among the
        /// standard units has factor 1 and offset 0.
        /// </summary>
        private readonly List<MeasurementUnit> units = new List<MeasurementUnit>();

        internal MeasurementUnitGroup(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The group's units, aliases left out.
        /// </summary>
        public IEnumerable<MeasurementUnit> Units
        {
            get { return this.units; }
        }

        /// <summary>
        /// The groups that have more than one unit to choose from.
        /// </summary>
        public static IEnumerable<MeasurementUnitGroup> ConvertibleUnitGroups
        {
            get
            {
                // Groups made by NewSingleUnit hold exactly one unit and are left out.
                return AllGroups.Where(g => g.units.Count > 1);
            }
        }

        internal static MeasurementUnitGroup GetByID(string id)
        {
            // Returns null when no group has that ID, and SingleOrDefault throws if two groups
            // share one. A NewSingleUnit group's ID is its unit's name, such as "rpm".
            return AllGroups.SingleOrDefault(g => g.ID == id);
        }

        private static IEnumerable<MeasurementUnitGroup> AllGroups
        {
            get
            {
                // Touching the units runs their registration, which creates the groups.
                if (MeasurementUnit.RegisteredUnits == null)
                    return Enumerable.Empty<MeasurementUnitGroup>();
                return groups;
            }
        }

        internal void Add(MeasurementUnit unit)
        {
            this.units.Add(unit);
        }

        public override string ToString()
        {
            return this.Name;
        }

        private static MeasurementUnitGroup NewGroup(string id, string name)
        {
            var group = new MeasurementUnitGroup(id, name);
            groups.Add(group);
            return group;
        }

        private static MeasurementUnit NewUnit(MeasurementUnitGroup group, string name, string longName, double factor = 1.0, double offset = 0.0)
        {
            // The name doubles as the symbol that ToString shows. Register uses Dictionary.Add, so
            // registering a second unit of the same name throws ArgumentException.
            var unit = new MeasurementUnit(name, name, longName, group, factor, offset);
            group.Add(unit);
            MeasurementUnit.Register(unit);
            return unit;
        }

        private static void NewAliases(MeasurementUnit unit, params string[] names)
        {
            foreach (string name in names)
                MeasurementUnit.Register(new MeasurementUnitAlias(name, unit));
        }

        private static void NewSingleUnit(string name, string longName)
        {
            NewUnit(NewGroup(name, longName), name, longName);
        }

        /// <summary>
        /// The units the program knows, by the names definitions and logs use. Metric units come
        /// first in each group, US units second.
        /// </summary>
        internal static void RegisterStandardUnits()
        {
            var speed = NewGroup("Speed", "Speed");
            var kmh = NewUnit(speed, "km/h", "kilometres per hour");
            // A factor is how many base units one unit holds: 60 mph is 60 × 1.609344 = 96.56
            // km/h.
            var mph = NewUnit(speed, "mph", "miles per hour", 1.609344);
            NewAliases(kmh, "kph", "kmh");
            NewAliases(mph, Localization.UnitType.Custom_MPH_Raw);

            var temperature = NewGroup("Temperature", "Temperature");
            var celsius = NewUnit(temperature, "°C", "degrees Celsius");
            // Fahrenheit also needs an offset: 212 °F is 212 × 5/9 − 160/9 = 100 °C in the base
            // unit, and 32 °F gives 0.
            var fahrenheit = NewUnit(temperature, "°F", "degrees Fahrenheit", 5.0 / 9.0, -160.0 / 9.0);
            NewAliases(celsius, "degC", "C");
            NewAliases(fahrenheit, "degF", "F");

            var pressure = NewGroup("Pressure", "Pressure");
            NewUnit(pressure, "kPa", "kilopascals");
            // 1 psi is about 6.895 kPa and 1 bar is 100 kPa, so psi and bar convert into each
            // other through kPa.
            NewUnit(pressure, "psi", "pounds per square inch", 6.894757293168361);
            NewUnit(pressure, "bar", "bar", 100.0);

            var distance = NewGroup("Distance", "Distance");
            NewUnit(distance, "km", "kilometres");
            NewUnit(distance, "mi", "miles", 1.609344);

            var massFlow = NewGroup("MassFlow", "Mass air flow");
            NewUnit(massFlow, "g/s", "grams per second");
            // The factor turns pounds per minute into grams per second: 453.59237 g per pound over
            // 60 seconds, about 7.56 g/s per lb/min.
            NewUnit(massFlow, "lb/min", "pounds per minute", 453.59237 / 60.0);

            var torque = NewGroup("Torque", "Torque");
            NewUnit(torque, "Nm", "newton metres");
            NewUnit(torque, "lb ft", "pound-feet", 1.3558179483314004);

            // Each of these units gets a group of its own, named by the long name and keyed by the
            // unit name.
            NewSingleUnit("rpm", "revolutions per minute");
            NewSingleUnit("%", "percent");
            NewSingleUnit("V", "volts");
            NewSingleUnit("ms", "milliseconds");
            NewSingleUnit("s", "seconds");
            NewSingleUnit("°", "degrees");
            NewSingleUnit("AFR", "air-fuel ratio");
            NewSingleUnit("λ", "lambda");
            // The empty name is a real registered unit with an empty symbol, so ConvertedValue
            // shows its number with no unit after it.
            NewSingleUnit(string.Empty, "no unit");
        }
    }
}
