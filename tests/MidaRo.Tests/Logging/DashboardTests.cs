/*
 * Saves dashboard presets and PID customizations through the application's managers and reads them
 * back. The first test adds presets for two platforms and shows the list follows the current
 * vehicle's platform. It also round-trips a preset through export and import, refuses a bare
 * import, and deletes the listed presets. The second stores customizations with a vehicle, reads
 * them through a new VehicleManager and re-saves them to the same bytes, also from the older
 * all-vehicle file. Both rely on TestDataFolder.Use for storage and on VehicleManager.Instance and
 * PresetManager.Instance keeping the current vehicle and presets across calls.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Dashboard;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Vehicles;
using MidaRo.Tests.Business;
using Xunit;

namespace MidaRo.Tests.Logging
{
    /// <summary>
    /// Dashboard presets and PID customizations as the dashboard and its dialogs keep them.
    /// </summary>
    [Collection("Device environment")]
    public sealed class DashboardTests
    {
        public DashboardTests()
        {
            TestDataFolder.Use();
        }

        [Fact]
        public void APresetSavedIsListedForItsPlatformLoadedExportedImportedAndDeleted()
        {
            var vehicle = new Vehicle { Name = "Track car", VIN = "JM1BL1S58A8000003", Platform = "MR1", ModelCode = "MR1-100" };
            VehicleManager.Instance.AddVehicle(vehicle);
            // The current vehicle's platform, MR1, decides which presets are listed.
            VehicleManager.Instance.CurrentVehicle = vehicle;

            // The grid as the gauge grid writes it: RPM at 0,0 and speed at 1,0.
            var grid = new XElement("gaugePresetConfiguration", new XAttribute("gridWidth", 2), new XAttribute("gridHeight", 8),
                new XElement("gauge", new XElement("pid", 0x0C), new XElement("x", 0), new XElement("y", 0)),
                new XElement("gauge", new XElement("pid", 0x0D), new XElement("x", 1), new XElement("y", 0)));
            var track = new DashboardPreset { Name = "Track", Description = "Laps", Platform = "MR1" };
            track.SetPIDGrid(grid);
            PresetManager.Instance.AddDashboardPreset(track);
            // Drag belongs to MR2, so it is not listed while the MR1 vehicle is current.
            var drag = new DashboardPreset { Name = "Drag", Platform = "MR2" };
            drag.SetPIDGrid(grid);
            PresetManager.Instance.AddDashboardPreset(drag);

            DashboardPreset listed = PresetManager.Instance.GetAllDashboardPresets().Single();
            Assert.Equal(new[] { "Track", "Laps", "MR1" }, new[] { listed.Name, listed.Description, listed.Platform });
            Assert.False(listed.IsSystem);
            // PIDs 0x0C and 0x0D resolve to RPM and Speed, in the grid's order.
            Assert.Equal(new[] { "RPM", "Speed" }, listed.GetPIDGrid().Elements("gauge").Select(g => LoggingManager.GetPIDByID((int)g.Element("pid")).Name));
            // The grid comes back with the same XML text it was set with.
            Assert.Equal(grid.ToString(), listed.GetPIDGrid().ToString());

            string export = Path.Combine(StorageManager.BaseStoragePath, "Track export.xml");
            listed.SaveToFile(export);
            // Importing the exported file adds a second Track preset rather than replacing the
            // first.
            PresetManager.Instance.ImportDashboardPreset(export);
            Assert.Equal(2, PresetManager.Instance.GetAllDashboardPresets().Count(p => p.Name == "Track"));
            File.WriteAllText(export, "<gaugePresetConfiguration />");
            // A bare gaugePresetConfiguration element is refused with a MidaRorException.
            Assert.Throws<MidaRorException>(() => PresetManager.Instance.ImportDashboardPreset(export));

            // Only listed presets are deleted, that is both Track copies, while Drag is kept.
            foreach (DashboardPreset preset in PresetManager.Instance.GetAllDashboardPresets())
                PresetManager.Instance.DeletePreset(preset);
            Assert.Empty(PresetManager.Instance.GetAllDashboardPresets());
            var flex = new Vehicle { Name = "Flex", VIN = "JM1BL1S58A8000005", Platform = "MR2" };
            VehicleManager.Instance.AddVehicle(flex);
            VehicleManager.Instance.CurrentVehicle = flex;
            // With an MR2 vehicle current, Drag is listed: the deletes left it alone.
            Assert.Equal("Drag", PresetManager.Instance.GetAllDashboardPresets().Single().Name);
        }

        [Fact]
        public void APIDCustomizationSavedWithTheVehicleComesBackEqual()
        {
            BasePID afr = LoggingManager.GetPIDByID(0x24);
            BasePID speed = LoggingManager.GetPIDByID(0x0D);
            PIDParametrizationPreset e85 = afr.Parametrization.Presets.Single(p => p.ID == "E85");
            var customizations = new PIDCustomizationCollection();
            // The AFR customization sets a preset, one parameter and a colour but no unit; the
            // speed one sets a unit and both alerts.
            customizations[afr] = new PIDCustomization(afr) { SelectedParametrizationPreset = e85, ParameterValues = { ["Stoichiometric"] = 9.765 }, LineColorText = "#FF112233" };
            customizations[speed] = new PIDCustomization(speed) { Unit = MeasurementUnit.GetByName("mph"), AlertWhenExceeds = true, ExceedsValue = 80.5, AlertWhenFallsBelow = true, FallsBelowValue = 2.25, PlaySound = true };
            var vehicle = new Vehicle { Name = "Flex", VIN = "JM1BL1S58A8000004", Platform = "MR2" };
            vehicle.SavePIDCustomizations(customizations);
            // The serialized bytes, kept to compare with later saves.
            byte[] saved = vehicle.PIDCustomizations;
            VehicleManager.Instance.AddVehicle(vehicle);

            // A new VehicleManager rather than Instance, so the customizations come back through
            // GetAllVehicles and GetPIDCustomizations instead of from the object just saved.
            PIDCustomizationCollection stored = new VehicleManager().GetAllVehicles().Single(v => v.ID == vehicle.ID).GetPIDCustomizations();
            PIDCustomization a = stored.GetForPID(afr), s = stored.GetForPID(speed);
            // The preset resolves to the PID's own E85 instance, not a copy.
            Assert.Same(e85, a.SelectedParametrizationPreset);
            Assert.Equal(9.765, a.ParameterValues["Stoichiometric"]);
            Assert.Equal("#FF112233", a.LineColorText);
            Assert.Null(a.Unit);
            Assert.Equal(MeasurementUnit.GetByName("mph"), s.Unit);
            Assert.Equal(new object[] { true, 80.5, true, 2.25, true }, new object[] { s.AlertWhenExceeds, s.ExceedsValue, s.AlertWhenFallsBelow, s.FallsBelowValue, s.PlaySound });
            // A PID without a customization gives null.
            Assert.Null(stored.GetForPID(LoggingManager.GetPIDByID(0x0C)));
            vehicle.SavePIDCustomizations(stored);
            // Saving what was read gives the same bytes, so nothing is lost or reordered on the
            // way.
            Assert.Equal(saved, vehicle.PIDCustomizations);

            // What older versions kept for all vehicles is read the same way, until it is removed.
            File.WriteAllBytes(Path.Combine(StorageManager.BaseStoragePath, "PIDCustomizations.xml"), saved);
            vehicle.SavePIDCustomizations(StorageManager.GetOldPIDCustomizations());
            // Read from the older file, the collection re-saves to the same bytes.
            Assert.Equal(saved, vehicle.PIDCustomizations);
            StorageManager.RemoveOldPIDCustomizations();
            Assert.Null(StorageManager.GetOldPIDCustomizations());
            // A vehicle with nothing saved has no customization for the PID.
            Assert.Null(new Vehicle().GetPIDCustomizations().GetForPID(afr));
        }
    }
}
