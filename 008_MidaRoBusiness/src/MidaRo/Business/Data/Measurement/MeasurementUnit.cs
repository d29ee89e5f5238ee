using System;
using System.Collections.Generic;

namespace MidaRo.Business.Data.Measurement
{
    /// <summary>
    /// A unit of one group. A value in the group's base unit is value * factor + offset, so any two
    /// units of one group convert into each other; units of different groups do not.
    /// </summary>
    public class MeasurementUnit : IEquatable<MeasurementUnit>
    {
        private static readonly Dictionary<string, MeasurementUnit> registeredUnits = new Dictionary<string, MeasurementUnit>();

        private readonly string symbol;
        private readonly string longName;
        private readonly double factor;
        private readonly double offset;

        static MeasurementUnit()
        {
            MeasurementUnitGroup.RegisterStandardUnits();
        }

        internal MeasurementUnit(string name, string symbol, string longName, MeasurementUnitGroup group, double factor = 1.0, double offset = 0.0)
        {
            this.Name = name;
            this.symbol = symbol;
            this.longName = longName;
            this.Group = group;
            this.factor = factor;
            this.offset = offset;
        }

        /// <summary>
        /// Every known unit by its name, aliases included (Localization.UnitType holds some names).
        /// </summary>
        public static IDictionary<string, MeasurementUnit> RegisteredUnits
        {
            get { return registeredUnits; }
        }

        /// <summary>
        /// The name the unit is registered under, as definitions and logs name it.
        /// </summary>
        public string Name { get; private set; }

        public MeasurementUnitGroup Group { get; private set; }

        /// <summary>
        /// The unit that the current unit set shows for this unit's group.
        /// </summary>
        public MeasurementUnit LocalizedUnit
        {
            get { return MeasurementUnitSet.Current[this.Group]; }
        }

        /// <summary>
        /// The registered unit of that name, or an UnknownMeasurementUnit that converts to
        /// nothing but itself.
        /// </summary>
        public static MeasurementUnit GetByName(string name)
        {
            MeasurementUnit unit;
            if (name != null && registeredUnits.TryGetValue(name, out unit))
                return unit;
            return new UnknownMeasurementUnit(name);
        }

        internal static void Register(MeasurementUnit unit)
        {
            registeredUnits.Add(unit.Name, unit);
        }

        /// <summary>
        /// Throws InvalidOperationException when the target unit belongs to another group.
        /// </summary>
        public virtual double ConvertValue(double value, MeasurementUnit target)
        {
            MeasurementUnit from = this.Resolve();
            MeasurementUnit to = target.Resolve();
            if (from.Equals(to))
                return value;
            if (from.Group != to.Group)
                throw new InvalidOperationException(string.Format("Cannot convert {0} to {1}.", this.Name, target.Name));

            double baseValue = value * from.factor + from.offset;
            return (baseValue - to.offset) / to.factor;
        }

        /// <summary>
        /// The unit an alias stands for; a unit stands for itself.
        /// </summary>
        internal virtual MeasurementUnit Resolve()
        {
            return this;
        }

        /// <summary>
        /// The symbol ("km/h"), which may be empty.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// The long name ("kilometres per hour") when longText is set, else the symbol.
        /// </summary>
        public virtual string ToString(bool longText)
        {
            return longText ? this.longName : this.symbol;
        }

        public virtual bool Equals(MeasurementUnit other)
        {
            return other != null && ReferenceEquals(this.Resolve(), other.Resolve());
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as MeasurementUnit);
        }

        public override int GetHashCode()
        {
            return this.Resolve().Name.GetHashCode();
        }
    }

    /// <summary>
    /// Another name for a registered unit; it converts, compares and displays as that unit.
    /// </summary>
    public class MeasurementUnitAlias : MeasurementUnit
    {
        private readonly MeasurementUnit unit;

        internal MeasurementUnitAlias(string name, MeasurementUnit unit)
            : base(name, null, null, unit.Group)
        {
            this.unit = unit;
        }

        internal override MeasurementUnit Resolve()
        {
            return this.unit;
        }

        public override string ToString(bool longText)
        {
            return this.unit.ToString(longText);
        }
    }

    /// <summary>
    /// A unit name nothing is registered under. It sits alone in a group of its own, shows its
    /// name, and converts only to a unit of the same name.
    /// </summary>
    public class UnknownMeasurementUnit : MeasurementUnit
    {
        public UnknownMeasurementUnit(string name)
            : base(name ?? string.Empty, name ?? string.Empty, name ?? string.Empty, new MeasurementUnitGroup(null, name ?? string.Empty))
        {
            this.Group.Add(this);
        }

        public override double ConvertValue(double value, MeasurementUnit target)
        {
            if (!this.Equals(target))
                throw new InvalidOperationException(string.Format("Cannot convert the unknown unit {0} to {1}.", this.Name, target?.Name));
            return value;
        }

        public override bool Equals(MeasurementUnit other)
        {
            return other is UnknownMeasurementUnit && other.Name == this.Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }
    }
}
