/*
 * Presents a three-dimensional table for the tune editor. X-axis header values are built once and
 * shared by every row view model, and each row carries its own Y-axis header value. ReloadAxes
 * writes the current scaled X and Y axis values into those headers and recomputes the two
 * difference-from-reference flags. It runs at the end of the constructor, after the axes-edit
 * message returns and on each AxisChanged event. Interpolation requests pass straight to the table
 * data with the selected row and column range.
 */
using System.Linq;
namespace MidaRo.FrontEnd.TuneEditor
{
    using GalaSoft.MvvmLight.CommandWpf;
    using System.Windows;
    using MidaRo.Business.Common;
    using MidaRo.Business.Data.ECU;
    using MidaRo.Business.Data.Measurement;
    using MidaRo.Business.Data.Tunes;
    class TableData3DViewModel : TableDataViewModel, ITableEditSurface
    {
        IUIContext uiContext;

        public TableData3DViewModel(TableData3D tableData, IUIContext uiContext)
            :base(tableData, uiContext)
        {
            this.uiContext = uiContext;

            var axisXUnit = this.TableData.Table.AxisXUnits;
            this.HeaderValues = TableData.AxisX
                .Select(axis => new ConvertedValue(axisXUnit, (double)axis.ScaledValue))
                .ToArray();

            // One row view model per table row, all referencing the same HeaderValues array; the Y
            // loop in ReloadAxes relies on Rows having at least SizeY entries.
            this.Rows = this.TableData.Rows
                .Select(row => new RowDataViewModel(row, this.HeaderValues))
                .ToArray();

            this.ReloadAxes();

            // The weak subscription keeps the table data from holding this view model alive.
            WeakEventManager<TableData, AxisChangedEventArgs>.AddHandler(tableData, "AxisChanged", TableData_AxisChanged);
        }

        public NumericTable Table => this.TableData.Table;

        public new TableData3D TableData => (TableData3D)this.tableData;

        public string AxisXLabel
        {
            get
            {
                var label = this.TableData.Table.AxisXLabel;
                var axisUnits = this.TableData.Table.AxisXUnits.LocalizedUnit.ToString();
                if (!string.IsNullOrEmpty(axisUnits))
                {
                    label = label + " [" + axisUnits + "]";
                }

                return label;
            }
        }

        public virtual string AxisYLabel
        {
            get
            {
                var label = this.TableData.Table.AxisYLabel;
                var axisUnits = this.TableData.Table.AxisYUnits.LocalizedUnit.ToString();
                if (!string.IsNullOrEmpty(axisUnits))
                {
                    label = label + " [" + axisUnits + "]";
                }

                return label;
            }
        }

        public ConvertedValue[] HeaderValues { get; private set; }

        public RowDataViewModel[] Rows { get; private set; }

        RelayCommand editAxesCommand;
        /// <summary>
        /// Built on first access; false tells the command to hold its delegates weakly.
        /// </summary>
        public RelayCommand EditAxesCommand => this.editAxesCommand ??
            (this.editAxesCommand = new RelayCommand(this.EditAxes, this.CanEditAxes, false));

        /// <summary>
        /// Mirrors AxisXLabel under the AxisLabel name, which the 2D view model also exposes.
        /// </summary>
        public string AxisLabel => this.AxisXLabel;

        bool axisXDifferentFromReference;
        public bool AxisXDifferentFromReference
        {
            get => this.axisXDifferentFromReference;
            // Set raises PropertyChanged only when the value actually changes; false stops it from
            // also broadcasting a message.
            private set => this.Set(ref this.axisXDifferentFromReference, value, false);
        }

        bool axisYDifferentFromReference;
        public bool AxisYDifferentFromReference
        {
            get => this.axisYDifferentFromReference;
            private set => this.Set(ref this.axisYDifferentFromReference, value, false);
        }

        private void EditAxes()
        {
            this.MessengerInstance.Send(new EditAxes3DMessage(this.TableData));

            // Runs after the synchronous send, so edits made by the message handler are reflected
            // in the headers.
            this.ReloadAxes();
        }

        /// <summary>
        /// The command is enabled if either axis is editable, so a table with a fixed X axis and an
        /// editable Y axis can still open the editor.
        /// </summary>
        bool CanEditAxes() => TableData.Table.AxisXEditable || TableData.Table.AxisYEditable;

        void TableData_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            this.ReloadAxes();
        }

        private void ReloadAxes()
        {
            for (int i = 0; i < this.TableData.SizeX; i++)
            {
                this.HeaderValues[i].OriginalValue = ((NumericCellData)this.TableData.AxisX[i]).ScaledValue;
            }

            for (int i = 0; i < this.TableData.SizeY; i++)
            {
                this.Rows[i].HeaderValue.OriginalValue = ((NumericCellData)this.TableData.AxisY[i]).ScaledValue;
            }

            this.AxisXDifferentFromReference = this.TableData.AxisX.Any(item => ((NumericCellData)item).IsDifferentFromReference);
            this.AxisYDifferentFromReference = this.TableData.AxisY.Any(item => ((NumericCellData)item).IsDifferentFromReference);
        }

        public void InterpolateHorizontally(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            this.TableData.InterpolateHorizontally(firstRow, lastRow, firstCol, lastCol);
        }

        public void InterpolateVertically(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            this.TableData.InterpolateVertically(firstRow, lastRow, firstCol, lastCol);
        }

        public void InterpolateBilinear(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            this.TableData.InterpolateBilinear(firstRow, lastRow, firstCol, lastCol);
        }
    }
}
