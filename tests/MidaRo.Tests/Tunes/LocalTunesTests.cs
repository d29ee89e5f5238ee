/*
 * Checks that a tune imported from a file and a tune customizer profile saved with a vehicle both
 * survive a round trip through the local database. Each test re-reads what it stored through a
 * fresh context or manager, not the objects it wrote. So the assertions see persisted values, and
 * a deleted or refused row shows up as an empty result.
 */
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Data.TuneCustomizer;
using MidaRo.Business.Vehicles;
using MidaRo.Tests.Business;
using Xunit;

namespace MidaRo.Tests.Tunes
{
    /// <summary>
    /// xUnit runs tests that share a collection name one at a time, so these tests never overlap
    /// with others using the same data folder and device variables.
    /// </summary>
    [Collection("Device environment")]
    public sealed class LocalTunesTests
    {
        public LocalTunesTests()
        {
            // xUnit builds a new instance for every test, so this runs before each test touches
            // LocalDataContext.
            TestDataFolder.Use();
        }

        /// <summary>
        /// EasyFlashViewModel.LoadLocalTunes: name or description holds the keywords, newest first.
        /// </summary>
        private static LocalTune[] LocalTunes(string keywords)
        {
            // Both sides are lowered, so "TRACK" still finds "Track day". AsNoTracking leaves the
            // rows detached once the context is disposed, which is why the delete below must hand
            // the row to a new context.
            using (var db = new LocalDataContext())
                return db.LocalTunes.Where(t => t.Name.ToLower().Contains(keywords.ToLower()) || t.Description.ToLower().Contains(keywords.ToLower()))
                    .AsNoTracking().OrderByDescending(t => t.LastModifiedOn).ToArray();
        }

        [Fact]
        public void AnImportedTuneShowsInTheLocalTunesUntilDeleted()
        {
            // Version is a decimal here and comes back from the list as 2000000, so the stored
            // column holds it scaled by a million.
            var file = new XmlTune { Name = "Track day", Description = "Imported from a .tun", Platform = "MR1", ModelCode = "MR1-100", Version = 2m };
            // Opening an empty tune for the same platform and model yields that model's default
            // calibration, which gives the file a table image of the right size.
            file.TableData = new LocalTune { Platform = "MR1", ModelCode = "MR1-100" }.XmlTune.GetEditableData(null, null, null).SaveToBinaryData();
            // A byte that differs from the defaults proves that the imported image, not a
            // regenerated default one, ends up in the row.
            file.TableData[0x40] = 99;
            string path = Path.Combine(TestDataFolder.Use(), "track.tun");
            using (var stream = File.Create(path))
                file.Save(stream);

            TuneStorage.ImportTune(path);
            LocalTune listed = LocalTunes("TRACK").Single();
            Assert.Equal("MR1", listed.Platform);
            Assert.Equal("MR1-100", listed.ModelCode);
            Assert.Equal(2000000, listed.Version);
            Assert.Equal(file.TableData, listed.XmlTune.TableData);

            // LocalTuneViewModel.Delete, on the row the list read without tracking.
            using (var db = new LocalDataContext())
            {
                // EF Core's Remove attaches a detached entity in the Deleted state, so the
                // untracked row from the list can be deleted by its key alone.
                db.LocalTunes.Remove(listed);
                db.SaveChanges();
            }
            Assert.Empty(LocalTunes("track"));

            // A file that is no tune adds nothing.
            File.WriteAllText(path, "<Dashboard />");
            // After the failed import, the next line checks that the refused file left no row
            // behind.
            Assert.Throws<InvalidDataException>(() => TuneStorage.ImportTune(path));
            Assert.Empty(LocalTunes("track"));
        }

        [Fact]
        public void ACustomizerProfileSavedWithTheVehicleComesBackEqual()
        {
            var vehicle = new Vehicle { Name = "Customized", VIN = "JM1BL1S58A7777777", Platform = "MR1", ModelCode = "MR1-101" };
            // Through this call the vehicle gets the ID that the read-back below matches on.
            VehicleManager.Instance.AddVehicle(vehicle);

            // TuneCustomizerViewModel: choices from the available ones, EndEdit saves and updates.
            TuneCustomizerProfile profile = vehicle.GetTuneCustomizerProfile();
            // The launch control values set below only matter on a model whose profile reports
            // launch control.
            Assert.True(profile.LaunchControlPresent);
            ModificationPreset vvtOff = profile.AvailableModificationPresets.GetByDescription(MidaRo.Localization.Tune.ModificationPreset_Vvtoff);
            profile.ModificationPresets.Add(vvtOff);
            // Single also asserts that this model offers exactly one block modification.
            profile.BlockModifications.Add(profile.AvailableBlockModifications.Single());
            // First throws if P0420 is not among the model's maskable codes, so the test depends
            // on the definitions file listing it.
            profile.DisabledDTCs.Add(vehicle.ModelDefinition.GetAllMaskableDTCs().First(d => d.Code == "P0420"));
            profile.LaunchControlSettings.EnableLaunchControl = true;
            profile.LaunchControlSettings.LaunchControlRPMLimit = 4200f;
            profile.LaunchControlSettings.MaxSpeedForLaunchControl = 3.5f;
            profile.LaunchControlSettings.NoLiftShiftMegaSpoolRetard = -2.25f;
            // Saving the profile onto the vehicle is not enough on its own; UpdateVehicle is what
            // writes the vehicle, profile included, to storage.
            vehicle.SaveTuneCustomizerProfile(profile);
            VehicleManager.Instance.UpdateVehicle(vehicle);

            // A separately built VehicleManager, not the Instance that saved the vehicle, reads it
            // back.
            Vehicle stored = new VehicleManager().GetAllVehicles().Single(v => v.ID == vehicle.ID);
            TuneCustomizerProfile loaded = stored.GetTuneCustomizerProfile();
            Assert.Equal(new[] { "Variable valve timing off" }, loaded.ModificationPresets.Select(p => p.Title));
            Assert.Equal(new[] { "Speed limiter" }, loaded.BlockModifications.Select(m => m.Title));
            // Loading resolves the saved block modification to the very object in the available
            // list, not to an equal copy.
            Assert.Same(loaded.AvailableBlockModifications.Single(), loaded.BlockModifications.Single());
            Assert.Equal(new[] { "P0420" }, loaded.GetAllDisabledDTCs().Select(d => d.Code));
            Assert.True(loaded.LaunchControlSettings.EnableLaunchControl);
            Assert.Equal(4200f, loaded.LaunchControlSettings.LaunchControlRPMLimit);
            Assert.Equal(3.5f, loaded.LaunchControlSettings.MaxSpeedForLaunchControl);
            Assert.Equal(-2.25f, loaded.LaunchControlSettings.NoLiftShiftMegaSpoolRetard);
            // Never set above, so the round trip must keep its default false.
            Assert.False(loaded.LaunchControlSettings.LaunchControlMegaSpoolEnabled);
        }
    }
}
