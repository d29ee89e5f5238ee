/*
 * Tests VehicleManager persistence, platform and model lookup, table axis sharing and vehicle
 * identification, all against the data that TestDataFolder.Use selects. Persistence is proven by
 * building new VehicleManager instances, which must read back what the singleton Instance wrote.
 * Identification goes through a J2534 driver chosen in UserSettings.Current, with the car's VIN
 * and calibration ID passed to the driver through MIDARO_J2534_ECU. Dispose clears that variable
 * and the chosen hardware interface, so later tests do not inherit either.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Vehicles;
using MidaRo.Tests.Business;
using MidaRo.Tests.J2534;
using MidaRo.VehicleInterfaceWrappers.J2534;
using Xunit;

namespace MidaRo.Tests.Vehicles
{
    [Collection("Device environment")]
    public sealed class VehicleManagerTests : IDisposable
    {
        public VehicleManagerTests()
        {
            // This runs before every fact, so each one reads and writes the same test data folder.
            TestDataFolder.Use();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", null);
            // The identify fact sets the settings' hardware interface. It is reset here so other
            // tests do not open that driver.
            UserSettings.Current.HardwareInterface = null;
        }

        [Fact]
        public void AVehicleAddedAndUpdatedIsFoundAgainAfterAFreshStart()
        {
            var manager = VehicleManager.Instance;
            var vehicle = new Vehicle { Name = "Daily", VIN = "MRVEHICLETEST0001", Platform = "MR1", ModelCode = "MR1-101" };
            manager.AddVehicle(vehicle);
            // AddVehicle must assign an ID to the object passed in; the later lookups by ID depend
            // on it.
            Assert.NotEqual(0, vehicle.ID);

            vehicle.Name = "Weekend";
            vehicle.Notes = "Stage 1";
            vehicle.TuneCustomizerProfile = new byte[] { 1, 2, 3 };
            vehicle.PIDCustomizations = new byte[] { 4, 5 };
            vehicle.SetDashboardLayout(new XElement("PassiveGaugeGridLayout", new XElement("LastPresetName", "Track")));
            manager.UpdateVehicle(vehicle);
            manager.CurrentVehicle = vehicle;

            // A new manager reads only what the database file holds.
            var fresh = new VehicleManager();
            // Single fails if the VIN was stored twice, so it also checks that UpdateVehicle did
            // not add a row.
            Vehicle stored = fresh.GetAllVehicles().Single(v => v.VIN == vehicle.VIN);
            Assert.Equal(vehicle.ID, stored.ID);
            Assert.Equal("Weekend", stored.Name);
            Assert.Equal("Stage 1", stored.Notes);
            Assert.Equal(new byte[] { 1, 2, 3 }, stored.TuneCustomizerProfile);
            Assert.Equal(new byte[] { 4, 5 }, stored.PIDCustomizations);
            Assert.Equal("Track", (string)stored.GetDashboardLayout().Element("LastPresetName"));
            // Assert.Same requires shared definition objects: the platform a stored vehicle
            // resolves from its code is the very instance GetByCode returns.
            Assert.Same(PlatformDefinition.GetByCode("MR1"), stored.PlatformDefinition);
            Assert.Equal("MR1-101", stored.ModelDefinition.ModelCode);
            // The singleton's CurrentVehicle is persisted, since a new manager knows it without
            // being told.
            Assert.Equal(vehicle.ID, fresh.CurrentVehicle.ID);

            // Editing another vehicle keeps the current one current.
            var other = new Vehicle { Name = "Other", VIN = "MRVEHICLETEST0002" };
            fresh.AddVehicle(other);
            other.Notes = "Spare";
            fresh.UpdateVehicle(other);
            // Updating a vehicle that is not current must leave the stored current vehicle
            // unchanged.
            Assert.Equal(vehicle.ID, new VehicleManager().CurrentVehicle.ID);
            // A vehicle added without a Platform reads back with a null PlatformDefinition rather
            // than failing.
            Assert.Null(new VehicleManager().GetAllVehicles().Single(v => v.ID == other.ID).PlatformDefinition);

            // What the log viewer saves on the current vehicle, read by VIN, is kept when the
            // dashboard writes the current vehicle back at exit.
            Vehicle byVin = manager.GetAllVehicles().Single(v => v.VIN == vehicle.VIN);
            // byVin is a separate object from manager.CurrentVehicle. The update of CurrentVehicle
            // below still carries the old PIDCustomizations, so the expected { 6 } requires that
            // writing the current vehicle back does not overwrite this value.
            byVin.PIDCustomizations = new byte[] { 6 };
            manager.UpdateVehicle(byVin);
            manager.CurrentVehicle.SetDashboardLayout(new XElement("PassiveGaugeGridLayout"));
            manager.UpdateVehicle(manager.CurrentVehicle);
            Assert.Equal(new byte[] { 6 }, new VehicleManager().GetAllVehicles().Single(v => v.ID == vehicle.ID).PIDCustomizations);
        }

        [Fact]
        public void PlatformsAreFoundByCodeAndByLegacyCode()
        {
            PlatformDefinition platform = PlatformDefinition.GetByCode("MR2");
            Assert.Equal("MidaRo ECU 2 (flex fuel)", platform.Name);
            Assert.True(platform.ShowE85Calculator);
            // "MR2L" is only a legacy code. GetByCode returns null for it, while
            // GetByCodeOrLegacyCode maps it to the MR2 platform and returns null for null input
            // instead of throwing.
            Assert.Same(platform, PlatformDefinition.GetByCodeOrLegacyCode("MR2"));
            Assert.Same(platform, PlatformDefinition.GetByCodeOrLegacyCode("MR2L"));
            Assert.Null(PlatformDefinition.GetByCode("MR2L"));
            Assert.Null(PlatformDefinition.GetByCodeOrLegacyCode(null));
            Assert.Contains(platform, PlatformDefinition.AvailablePlatforms);

            // Any calibration ID of a model gives that model, named by its last code.
            Assert.Same(platform.GetModelDefinition("MR2-305"), platform.GetModelDefinition("MR2-300"));
            Assert.Equal("MR2-305", platform.GetModelDefinition("MR2-300").ModelCode);
            Assert.Equal("Engine speed", platform.PIDDefinitions.Single(p => p.Offset == 0x0C).Name);
        }

        [Fact]
        public void TablesNamingTheSameAxisShareIt()
        {
            ModelDefinition model = PlatformDefinition.GetByCode("MR1").GetModelDefinition("MR1-100");
            // Each cast throws InvalidCastException if the named table is not a NumericTable.
            var timing = (NumericTable)model.Tables.Single(t => t.Name == "Ignition timing");
            var revLimit = (NumericTable)model.Tables.Single(t => t.Name == "Rev limit");

            // AxisXSharedWithTables lists only the other tables, not the timing table itself.
            Assert.Equal(new[] { "Fuel enrichment" }, timing.AxisXSharedWithTables.Select(t => t.Name));
            Assert.True(timing.AxisYShared);
            Assert.Equal("rpm", timing.AxisXUnits.Name);
            Assert.Equal(50f, timing.MaxValue);
            // One axis: it is the X axis, shared with no table, and there is no Y axis.
            Assert.Equal("°C", revLimit.AxisXUnits.Name);
            Assert.False(revLimit.AxisXShared);
            Assert.Null(revLimit.AxisYSharedWithTables);
        }

        /// <summary>
        /// Over the J2534 stand-in driver (stubs/J2534, built by .ci/run), chosen as the settings
        /// keep it.
        /// </summary>
        [Fact]
        public void IdentifyVehicleReadsTheCarThroughTheChosenInterfaceAndFindsItAgain()
        {
            // The description is built from XML, the way a saved setting is loaded, with DLLPath
            // naming the driver that StandInDriver.DriverPath() returns.
            UserSettings.Current.HardwareInterface = new J2534InterfaceDescription(new XElement("HardwareInterface",
                new XElement("Name", "MidaRo stand-in"), new XElement("DLLPath", StandInDriver.DriverPath())));
            // The vin and calibration_id fields set here are what IdentifyVehicle is expected to
            // read back through the driver.
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", "vin=MRVEHICLETEST0003;calibration_id=MR1-100");
            var manager = VehicleManager.Instance;
            // This is read before identifying because requiresMigration is expected to be true
            // exactly when the store had no vehicles yet.
            bool noVehiclesYet = !manager.GetAllVehicles().Any();

            bool existing, requiresMigration;
            Vehicle vehicle = manager.IdentifyVehicle(null, out existing, out requiresMigration);
            Assert.Equal("MRVEHICLETEST0003", vehicle.VIN);
            Assert.Same(PlatformDefinition.GetByCode("MR1"), vehicle.PlatformDefinition);
            // Calibration ID MR1-100 yields model code MR1-101, the model's last code, just as
            // MR2-300 yields MR2-305 in the platform fact.
            Assert.Equal("MR1-101", vehicle.ModelCode);
            Assert.False(existing);
            Assert.Equal(noVehiclesYet, requiresMigration);
            manager.AddVehicle(vehicle);

            // The same car again is the stored vehicle, not a second one.
            Vehicle again = manager.IdentifyVehicle(null, out existing, out requiresMigration);
            Assert.True(existing);
            Assert.False(requiresMigration);
            Assert.Equal(vehicle.ID, again.ID);
            manager.UpdateVehicle(again);
            // Identifying a stored car and updating it must leave a single row for that VIN.
            Assert.Single(manager.GetAllVehicles(), v => v.VIN == vehicle.VIN);

            // A calibration the definitions do not know keeps its ID as the model code.
            Environment.SetEnvironmentVariable("MIDARO_J2534_ECU", "vin=MRVEHICLETEST0004;calibration_id=ZZ-9");
            Vehicle unknown = manager.IdentifyVehicle(null, out existing, out requiresMigration);
            Assert.False(existing);
            // An unknown calibration gives a null Platform, but the raw ID is still kept in
            // ModelCode.
            Assert.Null(unknown.Platform);
            Assert.Equal("ZZ-9", unknown.ModelCode);
        }
    }
}
