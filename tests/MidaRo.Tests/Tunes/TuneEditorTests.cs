/*
 * Drives the tune editor's data layer: opening a LocalTune yields EditableTuneData whose tables
 * are looked up by name, and cells are changed through ScaledValue. The Save helper writes the
 * binary image back into the tune and the database, then clears the data's modified state. The
 * tests cover saving and reopening, unit conversion and limits on cell edits, interpolation along
 * uneven axes, and axis edits with and without rescaling. They also cover a stored calibration on
 * shifted axis points and comparisons against stock, last saved, another image and a ROM file.
 * Open can fill in a missing model and default table data, so a tune is always opened before it is
 * saved.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Licensing;
using MidaRo.Tests.Business;
using Xunit;

namespace MidaRo.Tests.Tunes
{
    /// <summary>
    /// The tune editor's business side, called as TuneEditorViewModel and the table and cell view
    /// models call it, on the MR1 model of the definitions file.
    /// </summary>
    [Collection("Device environment")]
    public sealed class TuneEditorTests
    {
        public TuneEditorTests()
        {
            // xUnit makes a new instance per test, so this runs before every test's first database
            // or file access.
            TestDataFolder.Use();
        }

        private static EditableTuneData Open(LocalTune tune, UserSettings settings = null)
        {
            // A null settings argument becomes a fresh UserSettings with unsafe values disallowed.
            // The limits test passes its own instance so that it can switch that later.
            return tune.XmlTune.GetEditableData(null, settings ?? new UserSettings(), License.Current);
        }

        private static T Table<T>(EditableTuneData data, string name) where T : TableData
        {
            // Single fails if no table or more than one has the name, and the cast throws if the
            // table has another dimension type.
            return (T)data.Tables.Single(t => t.Table.Name == name);
        }

        private static NumericCellData Cell(TableData3D map, int row, int column)
        {
            // Row is the Y index and column the X index; for example, row 3, column 5 is the sixth
            // value of the fourth row.
            return (NumericCellData)map.Rows.ElementAt(row).Values.ElementAt(column);
        }

        /// <summary>
        /// TuneEditorViewModel.Save: insert (ID 0) or attach, table data into the tune file, columns
        /// from the file, SaveChanges.
        /// </summary>
        private static void Save(LocalTune tune, EditableTuneData data)
        {
            using (var db = new LocalDataContext())
            {
                // ID 0 marks a tune that has never been stored. Attach comes before the property
                // writes below, so change tracking sees those writes as modifications at
                // SaveChanges.
                if (tune.ID == 0)
                    db.LocalTunes.Add(tune);
                else
                    db.Attach(tune);
                tune.XmlTune.TableData = data.SaveToBinaryData();
                tune.XmlTune.LastModifiedOn = DateTime.Now;
                tune.XmlTune.Author = License.Current.DisplayName;
                // This comes after the XmlTune edits, so the name, model and version columns
                // checked by Load reflect them.
                tune.SynchronizeXmlToDB(true);
                db.SaveChanges();
            }
            // This runs only after SaveChanges succeeded, which is what makes IsModified false
            // afterwards; if the commit throws, the data stays marked as modified.
            data.SaveUserChanges();
        }

        private static LocalTune Load(int id)
        {
            // The row is returned detached, so a later Save can Attach it in its own context.
            using (var db = new LocalDataContext())
                return db.LocalTunes.AsNoTracking().Single(t => t.ID == id);
        }

        [Fact]
        public void ANewTuneSavedAndOpenedAgainHasTheSameTableValues()
        {
            // A new tune for a platform without a model takes the platform's default model.
            var tune = new LocalTune { Platform = "MR1", ModelCode = null };
            EditableTuneData data = Open(tune);
            // With ModelCode null, Open filled in the platform's default model on the tune itself.
            Assert.Equal("MR1-101", tune.XmlTune.ModelCode);
            // The table order is asserted as well as the names.
            Assert.Equal(new[] { "Ignition timing", "Fuel enrichment", "Rev limit", "Idle speed", "Fan switch-on temperature" }, data.Tables.Select(t => t.Table.Name));

            var ignition = Table<TableData3D>(data, "Ignition timing");
            Cell(ignition, 3, 5).ScaledValue = 21.5f;
            ((NumericCellData)Table<TableData2D>(data, "Rev limit").Values.ElementAt(7)).ScaledValue = 7200f;
            tune.XmlTune.Name = "Stage 1";
            tune.XmlTune.Version = 1.5m;
            Save(tune, data);
            Assert.False(data.IsModified);

            LocalTune stored = Load(tune.ID);
            Assert.Equal("Stage 1", stored.Name);
            Assert.Equal("MR1-101", stored.ModelCode);
            // 1.5 becomes 1500000, the version scaled by a million.
            Assert.Equal(1500000, stored.Version);
            EditableTuneData reopened = Open(stored);
            // The stored axis points match the model's, so reopening moved nothing.
            Assert.False(reopened.WasInterpolated);
            // The whole image is compared byte for byte, not just the edited cells.
            Assert.Equal(data.SaveToBinaryData(), reopened.SaveToBinaryData());
            Assert.Equal(21.5f, Cell(Table<TableData3D>(reopened, "Ignition timing"), 3, 5).ScaledValue);
            Assert.Equal(7200f, ((NumericCellData)Table<TableData2D>(reopened, "Rev limit").Values.ElementAt(7)).ScaledValue);

            // A second save updates the same row.
            ((NumericCellData)Table<TableData1D>(reopened, "Idle speed").VariableValue).ScaledValue = 850f;
            // This tune now has an ID, so Save takes the Attach path; the count below shows that
            // no second row was inserted.
            Save(stored, reopened);
            Assert.Equal(850f, ((NumericCellData)Table<TableData1D>(Open(Load(tune.ID)), "Idle speed").VariableValue).ScaledValue);
            using (var db = new LocalDataContext())
                Assert.Equal(1, db.LocalTunes.Count(t => t.ID == tune.ID));
        }

        [Fact]
        public void ACellEditedInTheUsersUnitStoresTheRawValueWithinTheLimits()
        {
            var settings = new UserSettings();
            EditableTuneData data = Open(new LocalTune { Platform = "MR1", ModelCode = "MR1-100" }, settings);
            var fan = Table<TableData1D>(data, "Fan switch-on temperature");
            var cell = (NumericCellData)fan.VariableValue;
            var changes = new System.Collections.Generic.List<string>();
            // This records every property name the table raises, so the test can check that the
            // table reported its change.
            fan.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // As CellDataViewModel converts what the user types, here in °F.
            MeasurementUnit celsius = fan.VariableValue.OwnerTable.ValueUnits, fahrenheit = MeasurementUnit.GetByName("°F");
            // 212 °F converts to 100 °C, the table's own unit.
            cell.ScaledValue = (float)fahrenheit.ConvertValue(212.0, celsius);
            Assert.Equal(200, data.SaveToBinaryData()[0x1D2]); // 100 °C at 0.5 °C per step
            Assert.True(fan.IsModified);
            Assert.True(fan.IsDifferentFromReference);
            Assert.True(data.IsModified);
            Assert.Contains(nameof(TableData.IsModified), changes);
            // The reference here is the stock value of 95 °C, which is why the table counts as
            // different.
            Assert.Equal(95f, cell.ScaledReferenceValue);

            // 240 °F is past the table's 110 °C; refused, the value stays.
            Assert.Throws<ArgumentOutOfRangeException>(() => cell.ScaledValue = (float)fahrenheit.ConvertValue(240.0, celsius));
            Assert.Throws<ArgumentOutOfRangeException>(() => cell.ScaledValue = 79f);
            Assert.Equal(100f, cell.ScaledValue);

            // The user setting lifts the table's limits but not the range of the stored raw value.
            settings.AllowUnsafeValuesInTuneEditor = true;
            cell.ScaledValue = 120f;
            // 120 °C at 0.5 °C per step gives raw 240.
            Assert.Equal(240, data.SaveToBinaryData()[0x1D2]);
            // What the ECU cannot store stays refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => cell.ScaledValue = 130f);
        }

        [Fact]
        public void InterpolationFollowsTheAxisPositions()
        {
            EditableTuneData data = Open(new LocalTune { Platform = "MR1", ModelCode = "MR1-100" });
            var ignition = Table<TableData3D>(data, "Ignition timing");
            // Columns 10..12 lie at 4800, 5200, 5800 rpm; rows 0..2 at 10, 20, 30 % load.
            Cell(ignition, 0, 10).ScaledValue = 10f;
            Cell(ignition, 0, 12).ScaledValue = 20f;
            Cell(ignition, 2, 10).ScaledValue = 30f;
            Cell(ignition, 2, 12).ScaledValue = 40f;
            float untouched = Cell(ignition, 3, 11).ScaledValue;

            // Column 11 lies 0.4 of the way along the axis, (5200 - 4800) / (5800 - 4800), and row
            // 1 halfway between the rows. Row 1, column 11 is therefore halfway between 14 and 34,
            // which gives 24.
            ignition.InterpolateBilinear(0, 2, 10, 12);
            Assert.Equal(14f, Cell(ignition, 0, 11).ScaledValue);   // 10 + 0.4 * 10
            Assert.Equal(20f, Cell(ignition, 1, 10).ScaledValue);
            Assert.Equal(24f, Cell(ignition, 1, 11).ScaledValue);
            Assert.Equal(34f, Cell(ignition, 2, 11).ScaledValue);
            // A cell outside the given block is not touched.
            Assert.Equal(untouched, Cell(ignition, 3, 11).ScaledValue);

            // Vertically each column goes from its own top to its own bottom.
            Cell(ignition, 0, 11).ScaledValue = 0f;
            Cell(ignition, 2, 11).ScaledValue = 10f;
            // The rows are given bottom first, and the result is the same as top first: halfway
            // between 0 and 10 is 5.
            ignition.InterpolateVertically(2, 0, 11, 11);
            Assert.Equal(5f, Cell(ignition, 1, 11).ScaledValue);
            Cell(ignition, 1, 11).ScaledValue = 0f;
            // The row's end values are 20, set by the bilinear pass at column 10, and 30, halfway
            // between 20 and 40 at column 12.
            ignition.InterpolateHorizontally(1, 1, 10, 12);
            Assert.Equal(24f, Cell(ignition, 1, 11).ScaledValue);   // 20 + 0.4 * (30 - 20)

            // A curve: 4500 at -20 °C, 7000 at 80 °C.
            var revLimit = Table<TableData2D>(data, "Rev limit");
            // The indices are given high first. The curve's axis points implied by the result are
            // -20, 0, 20, 40, 60 and 80 °C, 500 rpm apart each. Values 6 and 7 lie outside the
            // range and keep 7000 and 6500.
            revLimit.Interpolate(5, 0);
            Assert.Equal(new[] { 4500f, 5000f, 5500f, 6000f, 6500f, 7000f, 7000f, 6500f }, revLimit.Values.Cast<NumericCellData>().Select(c => c.ScaledValue));
            ((NumericCellData)revLimit.Values.ElementAt(2)).ScaledValue = 5000f;
            // The end values are unchanged, so index 2 goes back to 5500.
            revLimit.Interpolate(0, 5);
            Assert.Equal(5500f, ((NumericCellData)revLimit.Values.ElementAt(2)).ScaledValue);
        }

        [Fact]
        public void AnEditedAxisRescalesEveryTableOnIt()
        {
            EditableTuneData data = Open(new LocalTune { Platform = "MR1", ModelCode = "MR1-100" });
            var ignition = Table<TableData3D>(data, "Ignition timing");
            var fuel = Table<TableData3D>(data, "Fuel enrichment");
            int axisChanged = 0;
            // Fuel enrichment shares the X axis with ignition timing, so an edit made through
            // ignition must reach it too.
            fuel.AxisChanged += (s, e) => axisChanged++;

            // The axis editor hands the axis over in the user's unit (rpm has no other).
            float[] axis = ignition.AxisX.Select(a => (float)a.Value).ToArray();
            axis[1] = 1000f;
            // The point at index 1 moves from 1200 to 1000 rpm, with rescaling on.
            ignition.EditAxes(axis, null, true);

            Assert.Equal(1000.0, fuel.AxisX[1].ScaledValue.OriginalValue);
            // The shared table raises AxisChanged exactly once for the edit.
            Assert.Equal(1, axisChanged);
            Assert.Equal(12.5f, Cell(ignition, 0, 1).ScaledValue);  // halfway between 11.5 (800) and 13.5 (1200)
            Assert.Equal(11.0f, Cell(ignition, 1, 1).ScaledValue);  // between 10 and 12
            // The last argument compares to three decimal places.
            Assert.Equal(14.65f, Cell(fuel, 0, 1).ScaledValue, 3);  // 14.625 rounded to the 0.05 step
            Assert.Equal(11.5f, Cell(ignition, 0, 0).ScaledValue);
            // Axis points are numeric cells with their own reference, so a moved point shows as
            // changed.
            Assert.True(((NumericCellData)ignition.AxisX[1]).IsDifferentFromReference);

            // Without rescale only the axis moves.
            axis[1] = 1100f;
            // Without rescaling, the cells keep the values computed for 1000 rpm while the point
            // moves to 1100.
            ignition.EditAxes(axis, null, false);
            Assert.Equal(12.5f, Cell(ignition, 0, 1).ScaledValue);
            Assert.Equal(1100.0, ignition.AxisX[1].ScaledValue.OriginalValue);
            // A point the ECU cannot store changes nothing.
            axis[1] = 70000f;
            // The axis check fails before anything changes, so the point stays at 1100 afterwards.
            Assert.Throws<ArgumentOutOfRangeException>(() => ignition.EditAxes(axis, null, true));
            Assert.Equal(1100.0, ignition.AxisX[1].ScaledValue.OriginalValue);
        }

        [Fact]
        public void AStoredTuneOnOtherPointsOfAFixedAxisIsMovedOntoTheModelsPoints()
        {
            var tune = new LocalTune { Platform = "MR1", ModelCode = "MR1-100" };
            // The model's default calibration as bytes, edited directly to simulate a stored tune.
            byte[] calibration = Open(tune).SaveToBinaryData();
            calibration[0x2C + 1] = 10; // the coolant axis's second point: 10 °C instead of 0 °C
            tune.XmlTune.TableData = calibration;

            EditableTuneData data = Open(tune);
            // Opening moved the values onto the model's points, which counts both as interpolated
            // and as an unsaved change.
            Assert.True(data.WasInterpolated);
            Assert.True(data.IsModified);
            var revLimit = Table<TableData2D>(data, "Rev limit");
            Assert.Equal(0.0, revLimit.Axis[1].ScaledValue.OriginalValue);
            // 0 °C lies 20/30 of the way from -20 °C (4500) to 10 °C (5000): 4833.3.
            Assert.Equal(4833f, ((NumericCellData)revLimit.Values.ElementAt(1)).ScaledValue);
            // 20 °C is also a point of the stored axis, so its value carries over as it is.
            Assert.Equal(5500f, ((NumericCellData)revLimit.Values.ElementAt(2)).ScaledValue);
        }

        [Fact]
        public void ResetAndCompareMarkExactlyTheChangedCells()
        {
            var tune = new LocalTune { Platform = "MR1", ModelCode = "MR1-100" };
            EditableTuneData data = Open(tune);
            var ignition = Table<TableData3D>(data, "Ignition timing");
            var fuel = Table<TableData3D>(data, "Fuel enrichment");
            // This lists the cells that differ from the current reference as "row,column", row by
            // row.
            Func<TableData3D, string[]> differing = map => Enumerable.Range(0, map.SizeY)
                .SelectMany(r => Enumerable.Range(0, map.SizeX).Where(c => Cell(map, r, c).IsDifferentFromReference).Select(c => r + "," + c)).ToArray();

            Cell(ignition, 2, 3).ScaledValue = 30f;
            Cell(ignition, 7, 9).ScaledValue = 0f;
            // Loading the stock reference after the edits makes exactly the two edited cells
            // differ.
            data.LoadReferenceStock();
            Assert.Equal(new[] { "2,3", "7,9" }, differing(ignition));
            Assert.Empty(differing(fuel));
            // The table-level flag is false when none of its cells differ.
            Assert.False(fuel.IsDifferentFromReference);

            Cell(ignition, 7, 9).ResetToReference();
            Assert.Equal(new[] { "2,3" }, differing(ignition));

            Save(tune, data);
            // The reference is now the saved state, which already holds the 2,3 edit.
            data.LoadReferenceLastSaved();
            Assert.Empty(differing(ignition));
            Cell(ignition, 4, 4).ScaledValue = 40f;
            Assert.Equal(new[] { "4,4" }, differing(ignition));
            Assert.True(ignition.IsModified);
            // This returns to the last saved state, not to stock, so the saved 30 at 2,3 remains.
            data.ResetUserChanges();
            Assert.False(data.IsModified);
            Assert.Equal(30f, Cell(ignition, 2, 3).ScaledValue);
            Assert.Empty(differing(ignition));

            // Another tune, and a ROM file holding a calibration at 0x8000.
            byte[] other = data.SaveToBinaryData();
            // With ignition starting at 0x40 and 16 columns a row, 0x40 + 5 × 16 + 6 is row 5,
            // column 6, the cell reported below.
            other[0x40 + 5 * 16 + 6] += 4;
            data.LoadReference(other, "MR1-101");
            Assert.Equal(new[] { "5,6" }, differing(ignition));
            string rom = Path.Combine(TestDataFolder.Use(), "read.bin");
            // The file has room for the calibration at 0x8000 plus 0x200 bytes after it.
            var image = new byte[0x8000 + 0x200];
            Array.Copy(other, 0, image, 0x8000, other.Length);
            image[0x8000 + 0x100] ^= 1; // fuel, first cell
            File.WriteAllBytes(rom, image);
            // The ROM's calibration becomes the reference, so the bump in ignition still shows and
            // the flipped fuel byte adds one difference.
            data.LoadFromROMFile(rom);
            Assert.Equal(new[] { "5,6" }, differing(ignition));
            Assert.Equal(new[] { "0,0" }, differing(fuel));
            // A file that ends where the calibration would start holds none, and loading it
            // throws.
            File.WriteAllBytes(rom, new byte[0x8000]);
            Assert.Throws<MidaRorException>(() => data.LoadFromROMFile(rom));
        }
    }
}
