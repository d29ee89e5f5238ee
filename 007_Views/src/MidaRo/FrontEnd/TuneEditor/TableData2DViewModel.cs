/*
 * Presents a two-dimensional table, one axis and one row of values, for the tune editor. The
 * constructor builds the axis header values and a single row view model that shares them, then
 * ReloadAxis copies in the current scaled axis values and flags any that differ from the
 * reference. ReloadAxis runs again after the axis-edit message returns and whenever the table
 * raises AxisChanged. Only horizontal interpolation is supported, because there is a single row.
 */
using System;
using System.Linq;
namespace MidaRo.FrontEnd.TuneEditor
{
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Windows;
    using MidaRo.Business.Common;
    using MidaRo.Business.Data.ECU;
    using MidaRo.Business.Data.Measurement;
    using MidaRo.Business.Data.Tunes;
    class TableData2DViewModel : TableDataViewModel, ITableEditSurface
    {
        IUIContext uiContext;

        public TableData2DViewModel(TableData2D tableData, IUIContext uiContext)
            :base(tableData, uiContext)
        {
            this.uiContext = uiContext;

            var axisUnit = TableData.Table.AxisUnits;
            // Header values are created once here; later reloads update their OriginalValue in
            // place, so the row, which holds the same array, sees each change.
            this.HeaderValues = TableData.Axis
                .Select(axis => new ConvertedValue(axisUnit, (double)axis.ScaledValue))
                .ToArray();

            this.Rows = new RowDataViewModel[]
            {
                new RowDataViewModel(TableData, this.HeaderValues)
            };

            this.ReloadAxis();

            // Subscribed weakly, so the table data does not keep this view model alive once the
            // view drops it.
            WeakEventManager<TableData, AxisChangedEventArgs>.AddHandler(tableData, "AxisChanged", TableData_AxisChanged);
        }

        public NumericTable Table => this.TableData.Table;

        public new TableData2D TableData => (TableData2D)this.tableData;

        public string AxisLabel
        {
            get
            {
                 var label = this.TableData.Table.AxisLabel;
                var axisUnits = this.TableData.Table.AxisUnits.LocalizedUnit.ToString();
                if (!string.IsNullOrEmpty(axisUnits))
                {
                    label = label + " [" + axisUnits + "]";
                }

                return label;
            }
        }

        public ConvertedValue[] HeaderValues { get; private set; }

        public RowDataViewModel[] Rows { get; private set; }

        RelayCommand editAxisCommand;
        /// <summary>
        /// Created lazily on first use; the false argument makes the command hold its execute and
        /// can-execute delegates weakly.
        /// </summary>
        public RelayCommand EditAxisCommand => this.editAxisCommand ??
            (this.editAxisCommand = new RelayCommand(this.EditAxis, this.CanEditAxis, false));

        private void EditAxis()
        {
            this.MessengerInstance.Send(new EditAxis2DMessage(this.TableData));

            // The messenger delivers synchronously, so by this point any handler has applied its
            // axis edits and the reload picks them up.
            this.ReloadAxis();
        }

        bool CanEditAxis() => this.TableData.Table.AxisEditable;

        bool axisXDifferentFromReference;
        public bool AxisXDifferentFromReference
        {
            get => this.axisXDifferentFromReference;
            private set => this.Set(ref this.axisXDifferentFromReference, value, false);
        }

        public bool AxisYDifferentFromReference => false;

        private void ReloadAxis()
        {
            // Indexes HeaderValues up to Size, so Axis must have had at least Size entries when
            // the array was built.
            for (int i = 0; i < this.TableData.Size; i++)
            {
                this.HeaderValues[i].OriginalValue = ((NumericCellData)this.TableData.Axis[i]).ScaledValue;
            }

            this.AxisXDifferentFromReference = this.TableData.Axis.Any(item => ((NumericCellData)item).IsDifferentFromReference);
        }



        public void InterpolateHorizontally(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            this.TableData.Interpolate(firstCol, lastCol);
        }

        public void InterpolateVertically(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            throw new NotSupportedException();
        }

        public void InterpolateBilinear(int firstRow, int lastRow, int firstCol, int lastCol)
        {
            throw new NotSupportedException();
        }


        void TableData_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            this.ReloadAxis();
        }
    }
}
