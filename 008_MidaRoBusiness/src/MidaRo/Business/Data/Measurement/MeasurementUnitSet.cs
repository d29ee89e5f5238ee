using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Common;

namespace MidaRo.Business.Data.Measurement
{
    /// <summary>
    /// The unit shown for each group. Metric and US are fixed; Custom is the user's own choice per
    /// group, kept in UserSettings. Current follows UserSettings.Current.MeasurementUnitSetType.
    /// </summary>
    public class MeasurementUnitSet
    {
        public enum UnitSetType
        {
            Metric,
            US,
            Custom
        }

        internal static readonly MeasurementUnitSet Metric = FromPosition(0);
        internal static readonly MeasurementUnitSet US = FromPosition(1);

        internal MeasurementUnitSet()
        {
            this.GroupUnits = new Dictionary<string, MeasurementUnit>();
        }

        public static MeasurementUnitSet Current
        {
            get { return UserSettings.Current.UnitSet; }
        }

        /// <summary>
        /// The chosen unit by group ID. A group not listed shows its first (base) unit.
        /// </summary>
        public IDictionary<string, MeasurementUnit> GroupUnits { get; private set; }

        public MeasurementUnit this[MeasurementUnitGroup group]
        {
            get
            {
                MeasurementUnit unit;
                if (group.ID != null && this.GroupUnits.TryGetValue(group.ID, out unit))
                    return unit;
                return group.Units.First();
            }
        }

        /// <summary>
        /// The unit this set shows for the group of the unit registered under that name.
        /// </summary>
        public MeasurementUnit this[string unitName]
        {
            get { return this[MeasurementUnit.RegisteredUnits[unitName].Group]; }
        }

        internal static MeasurementUnitSet CopyOf(MeasurementUnitSet other)
        {
            var set = new MeasurementUnitSet();
            foreach (var pair in other.GroupUnits)
                set.GroupUnits.Add(pair.Key, pair.Value);
            return set;
        }

        /// <summary>
        /// Takes the unit at that position in each convertible group: metric units stand first,
        /// US units second.
        /// </summary>
        private static MeasurementUnitSet FromPosition(int position)
        {
            var set = new MeasurementUnitSet();
            foreach (var group in MeasurementUnitGroup.ConvertibleUnitGroups)
                set.GroupUnits.Add(group.ID, group.Units.ElementAt(position));
            return set;
        }
    }
}
