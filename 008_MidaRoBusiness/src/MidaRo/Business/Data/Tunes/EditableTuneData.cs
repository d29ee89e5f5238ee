using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MidaRo.Business.Common;
using System.Xml.Linq;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A tune opened for editing: one TableData per table of its model, read from the tune's
    /// calibration bytes by the layout of the definitions file. Each cell remembers the value last
    /// saved (IsModified) and a reference value (IsDifferentFromReference): stock, last saved,
    /// another tune or a ROM file. Bytes that no table covers are kept as they were.
    /// </summary>
    public class EditableTuneData : INotifyPropertyChanged
    {
        private readonly ModelLayout layout;
        private readonly UserSettings settings;
        private readonly List<TableData> tables = new List<TableData>();
        private readonly List<NumericCellData> cells = new List<NumericCellData>();
        private readonly byte[] stock;
        private byte[] data;
        private bool showExperimentalTables;

        /// <summary>
        /// Null data stands for the model's stock calibration (a new tune).
        /// </summary>
        internal EditableTuneData(ModelDefinition model, byte[] data, UserSettings settings)
        {
            this.ModelDefinition = model;
            this.settings = settings;
            this.layout = new ModelLayout(model);
            this.BuildTables();
            this.stock = this.layout.BuildStock(this.Layouts);
            if (data != null && data.Length != this.layout.CalibrationSize)
                throw new MidaRorException(string.Format("The tune's data ({0} bytes) does not fit model {1} ({2} bytes).", data.Length, model.ModelCode, this.layout.CalibrationSize));
            this.data = (byte[])(data ?? this.stock).Clone();
            foreach (NumericCellData cell in this.cells)
            {
                cell.Load(this.data);
                cell.MarkSaved();
                cell.LoadReference(this.stock);
            }
            this.FitStaticAxes();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ModelDefinition ModelDefinition { get; private set; }

        public IEnumerable<TableData> Tables
        {
            get { return this.tables; }
        }

        public bool ShowExperimentalTables
        {
            get { return this.showExperimentalTables; }
            set
            {
                this.showExperimentalTables = value;
                this.OnPropertyChanged(nameof(this.ShowExperimentalTables));
            }
        }

        /// <summary>
        /// True when an axis the user may not edit was stored with other points than the model's:
        /// its tables were then moved onto the model's points while loading.
        /// </summary>
        public bool WasInterpolated { get; private set; }

        public bool IsModified
        {
            get { return this.cells.Any(c => c.IsModified); }
        }

        internal bool AllowUnsafeValues
        {
            get { return this.settings != null && this.settings.AllowUnsafeValuesInTuneEditor; }
        }

        private IEnumerable<DataLayout> Layouts
        {
            get
            {
                return this.ModelDefinition.Definition.Elements("axis").Select(e => this.layout.Axis((string)e.Attribute("id")))
                    .Concat(this.ModelDefinition.Tables.Select(t => this.layout.Table(t)));
            }
        }

        /// <summary>
        /// The calibration with every table's current values, as XmlTune.TableData keeps it.
        /// </summary>
        public byte[] SaveToBinaryData()
        {
            var result = (byte[])this.data.Clone();
            foreach (NumericCellData cell in this.cells)
                cell.Write(result);
            return result;
        }

        /// <summary>
        /// The current values become the last saved ones.
        /// </summary>
        public void SaveUserChanges()
        {
            this.data = this.SaveToBinaryData();
            foreach (NumericCellData cell in this.cells)
                cell.MarkSaved();
            this.NotifyAll();
        }

        /// <summary>
        /// Back to the values last saved.
        /// </summary>
        public void ResetUserChanges()
        {
            this.Update(() =>
            {
                foreach (NumericCellData cell in this.cells)
                    cell.ResetToSaved();
            });
            foreach (TableData table in this.tables.Where(t => t.Axes.Any()))
                table.OnAxisChanged();
        }

        public void LoadReferenceStock()
        {
            this.SetReference(this.stock);
        }

        public void LoadReferenceLastSaved()
        {
            this.SetReference(this.data);
        }

        /// <summary>
        /// Compares against another tune's calibration (null: its model's stock values). One of
        /// another model of the platform is matched table by table, by name; a table it lacks, or
        /// holds in another size, shows no differences.
        /// </summary>
        public void LoadReference(byte[] tableData, string modelCode)
        {
            ModelDefinition model = this.ModelDefinition.Platform.GetModelDefinition(modelCode) ?? this.ModelDefinition;
            if (model == this.ModelDefinition)
            {
                this.SetReference(tableData ?? this.stock);
                return;
            }

            var other = new EditableTuneData(model, tableData, null);
            foreach (TableData table in this.tables)
            {
                NumericCellData[] mine = table.Cells.ToArray();
                NumericCellData[] theirs = other.tables.FirstOrDefault(t => t.Table.Name == table.Table.Name && t.GetType() == table.GetType())?.Cells.ToArray();
                bool fits = theirs != null && theirs.Length == mine.Length;
                for (int i = 0; i < mine.Length; i++)
                    mine[i].SetReference(fits ? theirs[i].Scaled : mine[i].Scaled);
            }
            this.NotifyAll();
        }

        /// <summary>
        /// Compares against the calibration of a ROM file (a whole read of the ECU).
        /// </summary>
        public void LoadFromROMFile(string fileName)
        {
            byte[] rom = File.ReadAllBytes(fileName);
            if (rom.Length < this.layout.CalibrationAddress + this.layout.CalibrationSize)
                throw new MidaRorException(string.Format("{0} is too short to be a ROM of model {1}.", Path.GetFileName(fileName), this.ModelDefinition.ModelCode));
            var calibration = new byte[this.layout.CalibrationSize];
            Array.Copy(rom, this.layout.CalibrationAddress, calibration, 0, calibration.Length);
            this.SetReference(calibration);
        }

        /// <summary>
        /// Moves an axis to new points (in its own unit); values that cannot be stored are refused
        /// before anything changes. Every table on the axis follows; with rescale their values are
        /// interpolated at the new points from the old ones.
        /// </summary>
        internal void EditAxis(AxisCellData[] axis, double[] newPoints, bool rescale)
        {
            if (newPoints.Length != axis.Length)
                throw new ArgumentException(string.Format("The axis has {0} points, not {1}.", axis.Length, newPoints.Length), nameof(newPoints));
            for (int i = 0; i < axis.Length; i++)
            {
                if (!axis[i].InRange(newPoints[i]))
                    throw new ArgumentOutOfRangeException(nameof(newPoints), newPoints[i], "An axis point cannot be stored.");
            }

            TableData[] affected = axis[0].Owners.ToArray();
            Func<double, double, double>[] before = affected.Select(t => t.Snapshot()).ToArray();
            this.Update(() =>
            {
                for (int i = 0; i < axis.Length; i++)
                    axis[i].SetScaled(newPoints[i]);
                if (rescale)
                {
                    for (int i = 0; i < affected.Length; i++)
                        affected[i].Resample(before[i]);
                }
            }, affected);
            foreach (TableData table in affected)
                table.OnAxisChanged();
        }

        internal void OnTableChanged()
        {
            this.OnPropertyChanged(nameof(this.IsModified));
        }

        private void BuildTables()
        {
            var axes = new Dictionary<string, AxisCellData[]>();
            foreach (NumericTable table in this.ModelDefinition.Tables.OfType<NumericTable>())
            {
                XElement definition = table.Definition;
                DataLayout values = this.layout.Table(table);
                string axisX = (string)definition.Attribute("axisX") ?? (string)definition.Attribute("axis");
                string axisY = (string)definition.Attribute("axisY");
                NumericCellData[] valueCells = Enumerable.Range(0, values.Count).Select(i => new NumericCellData(table, values, i, true)).ToArray();
                this.cells.AddRange(valueCells);

                if (axisX == null)
                    this.tables.Add(new TableData1D(this, table, valueCells[0]));
                else if (axisY == null)
                    this.tables.Add(new TableData2D(this, table, this.AxisCells(axes, axisX, table, table.AxisXUnits, null), valueCells));
                else
                    this.tables.Add(new TableData3D(this, table,
                        this.AxisCells(axes, axisX, table, table.AxisXUnits, null),
                        this.AxisCells(axes, axisY, table, table.AxisYUnits, table.AxisYStringFormat), valueCells));
            }
        }

        private AxisCellData[] AxisCells(Dictionary<string, AxisCellData[]> axes, string id, NumericTable table, MeasurementUnit unit, string format)
        {
            AxisCellData[] axis;
            if (!axes.TryGetValue(id, out axis))
            {
                DataLayout axisLayout = this.layout.Axis(id);
                axis = Enumerable.Range(0, axisLayout.Count).Select(i => new AxisCellData(table, axisLayout, i, unit, format)).ToArray();
                axes.Add(id, axis);
                this.cells.AddRange(axis);
            }
            return axis;
        }

        /// <summary>
        /// An axis that no table lets the user edit keeps the model's points: tables stored on
        /// other points are interpolated onto them.
        /// </summary>
        private void FitStaticAxes()
        {
            AxisCellData[][] staticAxes = this.tables.SelectMany(t => t.Axes).Distinct(new AxisComparer())
                .Where(axis => axis.Any(c => c.IsDifferentFromReference) && !axis[0].Owners.Any(t => IsEditable(t, axis)))
                .ToArray();
            foreach (AxisCellData[] axis in staticAxes)
            {
                this.WasInterpolated = true;
                this.EditAxis(axis, axis.Select(c => (double)c.ScaledReferenceValue).ToArray(), true);
            }
        }

        private static bool IsEditable(TableData table, AxisCellData[] axis)
        {
            var numeric = (NumericTable)table.Table;
            if (table is TableData3D map)
                return map.AxisX.Contains(axis[0]) ? numeric.AxisXEditable : numeric.AxisYEditable;
            return numeric.AxisEditable;
        }

        private void SetReference(byte[] reference)
        {
            foreach (NumericCellData cell in this.cells)
                cell.LoadReference(reference);
            this.NotifyAll();
        }

        private void Update(Action change, IEnumerable<TableData> tables = null)
        {
            TableData[] updated = (tables ?? this.tables).ToArray();
            foreach (TableData table in updated)
                table.BeginUpdate();
            try
            {
                change();
            }
            finally
            {
                foreach (TableData table in updated)
                    table.EndUpdate();
            }
        }

        private void NotifyAll()
        {
            foreach (TableData table in this.tables)
                table.NotifyAllChanged();
            this.OnPropertyChanged(string.Empty);
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private sealed class AxisComparer : IEqualityComparer<AxisCellData[]>
        {
            public bool Equals(AxisCellData[] x, AxisCellData[] y)
            {
                return x[0] == y[0];
            }

            public int GetHashCode(AxisCellData[] axis)
            {
                return axis[0].GetHashCode();
            }
        }
    }
}
