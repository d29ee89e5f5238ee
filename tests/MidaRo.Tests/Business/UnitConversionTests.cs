using System;
using MidaRo.Business.Data.Measurement;
using Xunit;

namespace MidaRo.Tests.Business
{
    public class UnitConversionTests
    {
        private static MeasurementUnit Unit(string name)
        {
            return MeasurementUnit.RegisteredUnits[name];
        }

        [Theory]
        [InlineData("km/h", 100.0, "mph", 62.1371192)]
        [InlineData("mph", 62.1371192, "km/h", 100.0)]
        [InlineData("°C", 100.0, "°F", 212.0)]
        [InlineData("°F", 32.0, "°C", 0.0)]
        public void ConvertsBothWaysWithinAGroup(string from, double value, string to, double expected)
        {
            Assert.Equal(expected, Unit(from).ConvertValue(value, Unit(to)), 5);
        }

        [Fact]
        public void RefusesToConvertAcrossGroups()
        {
            Assert.Throws<InvalidOperationException>(() => Unit("km/h").ConvertValue(1.0, Unit("°C")));
        }

        [Fact]
        public void AnAliasIsTheUnitItNames()
        {
            Assert.Equal(Unit("km/h"), Unit("kph"));
            Assert.Equal("km/h", Unit("kph").ToString());
            Assert.Equal(160.9344, Unit(MidaRo.Localization.UnitType.Custom_MPH_Raw).ConvertValue(100.0, Unit("km/h")), 6);
            Assert.DoesNotContain(Unit("km/h").Group.Units, u => u is MeasurementUnitAlias);
        }

        [Fact]
        public void AnUnknownUnitConvertsOnlyToItself()
        {
            MeasurementUnit unknown = MeasurementUnit.GetByName("furlong");

            Assert.IsType<UnknownMeasurementUnit>(unknown);
            Assert.Equal("furlong", unknown.ToString());
            Assert.Equal(3.0, unknown.ConvertValue(3.0, MeasurementUnit.GetByName("furlong")));
            Assert.Throws<InvalidOperationException>(() => unknown.ConvertValue(3.0, Unit("km")));
            Assert.Same(unknown, MeasurementUnitSet.Metric[unknown.Group]);
        }

        [Fact]
        public void SettingTheShownValueStoresItInTheOriginalUnit()
        {
            var value = new ConvertedValue { OriginalUnit = Unit("°C"), TargetUnit = Unit("°F"), StringFormat = "0.0", OriginalValue = 20.0 };

            value.Value = 212.0;

            Assert.Equal(100.0, value.OriginalValue, 9);
            Assert.Equal(212f, (float)value);
        }

        [Fact]
        public void UnitSetsShowTheirUnitForEachGroup()
        {
            MeasurementUnitGroup speed = Unit("km/h").Group;

            Assert.Equal(Unit("km/h"), MeasurementUnitSet.Metric[speed]);
            Assert.Equal(Unit("mph"), MeasurementUnitSet.US[MidaRo.Localization.UnitType.Custom_MPH]);
            Assert.Equal(Unit("°F"), MeasurementUnitSet.US[Unit("°C").Group]);
            Assert.Equal(Unit("rpm"), MeasurementUnitSet.US[Unit("rpm").Group]);
            Assert.Contains(speed, MeasurementUnitGroup.ConvertibleUnitGroups);
            Assert.DoesNotContain(Unit("rpm").Group, MeasurementUnitGroup.ConvertibleUnitGroups);
        }
    }
}
