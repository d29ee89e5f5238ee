/*
 * Saves a full set of user settings, reads them back through a new UserSettings, then resets them
 * with LoadDefaultSettings. A second test checks when SaveSettings raises PropertyChanged. Both
 * run in the shared device collection against the folder TestDataFolder.Use selects. So what is
 * saved here is what the next new UserSettings reads.
 */
using System.Collections.Generic;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Measurement;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using Xunit;

namespace MidaRo.Tests.Business
{
    // Shares the data folder and the current settings with the other tests of this collection.
    [Collection("Device environment")]
    public class UserSettingsTests
    {
        public UserSettingsTests()
        {
            // Points storage at the test data folder before each test, since xUnit builds a new
            // instance of the class for every test.
            TestDataFolder.Use();
        }

        [Fact]
        public void SavedSettingsComeBackAfterAFreshLoadAndDefaultsResetThem()
        {
            var settings = new UserSettings();
            settings.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.Custom;
            // Only the speed group is set, so the temperature group keeps °C in the custom set
            // read back below.
            settings.UnitSet.GroupUnits["Speed"] = MeasurementUnit.RegisteredUnits["mph"];
            settings.LogCommunications = true;
            settings.AutosaveLogs = false;
            settings.LastPlatformCode = "MR1";
            settings.LogViewerStepDelta = 0.25;
            settings.LocalTunesDisplayType = ListDisplayType.Grid;
            settings.FirstRun = false;
            settings.HardwareInterface = new OBDLinkSXInterfaceDescription("OBDLink SX", "SX123456") { LastBaudRate = 115200 };
            // Passing false saves without raising PropertyChanged, as the second test checks.
            settings.SaveSettings(false);

            // A new instance is read from, so the checks below hold only if the save reached the
            // settings it loads.
            var fresh = new UserSettings();

            Assert.Equal(MeasurementUnitSet.UnitSetType.Custom, fresh.MeasurementUnitSetType);
            // The speed group is looked up through km/h's group and yields mph, the unit stored
            // for it.
            Assert.Equal(MeasurementUnit.RegisteredUnits["mph"], fresh.UnitSet[MeasurementUnit.RegisteredUnits["km/h"].Group]);
            Assert.Equal(MeasurementUnit.RegisteredUnits["°C"], fresh.UnitSet[MeasurementUnit.RegisteredUnits["°F"].Group]);
            Assert.True(fresh.LogCommunications);
            Assert.False(fresh.AutosaveLogs);
            Assert.Equal("MR1", fresh.LastPlatformCode);
            Assert.Equal(0.25, fresh.LogViewerStepDelta);
            Assert.Equal(ListDisplayType.Grid, fresh.LocalTunesDisplayType);
            Assert.False(fresh.FirstRun);
            IVehicleInterfaceDescription adapter = fresh.HardwareInterface;
            // The adapter comes back as an equal description, with its name and last baud rate
            // kept.
            Assert.Equal(settings.HardwareInterface, adapter);
            Assert.Equal("OBDLink SX", adapter.Name);
            Assert.Equal(115200, ((OBDLinkSXInterfaceDescription)adapter).LastBaudRate);

            fresh.LoadDefaultSettings();

            Assert.Equal(MeasurementUnitSet.UnitSetType.Metric, fresh.MeasurementUnitSetType);
            Assert.Same(MeasurementUnitSet.Metric, fresh.UnitSet);
            // Switching back to Custom shows the custom set itself was reset: speed is km/h again,
            // not mph.
            fresh.MeasurementUnitSetType = MeasurementUnitSet.UnitSetType.Custom;
            Assert.Equal(MeasurementUnit.RegisteredUnits["km/h"], fresh.UnitSet[MeasurementUnit.RegisteredUnits["mph"].Group]);
            Assert.False(fresh.LogCommunications);
            Assert.True(fresh.AutosaveLogs);
            Assert.Null(fresh.LastPlatformCode);
            Assert.True(fresh.FirstRun);
            Assert.Null(fresh.HardwareInterface);
        }

        [Fact]
        public void SaveSettingsTellsListenersUnlessToldNotTo()
        {
            var settings = new UserSettings();
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            settings.SaveSettings(false);
            Assert.Empty(changed);

            settings.SaveSettings();
            // The default argument raises one PropertyChanged with an empty name, which by
            // INotifyPropertyChanged convention means every property may have changed.
            Assert.Equal(new[] { string.Empty }, changed);
        }
    }
}
