/*
 * Presents a table's axes in an edit dialog and writes the edited values back to the table data.
 * One constructor takes a 3D table with X and Y axes; the other takes a 2D table whose single axis
 * is shown in the X slots but named Z. Each axis is wrapped in a one-element row collection, and
 * EndEdit reads that element back. EndEdit validates and applies everything at once, so BeginEdit
 * and CancelEdit have nothing to do. Setters only assign fields and raise no change notification,
 * so the values are fixed after construction except RescaleTable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Common;
using GalaSoft.MvvmLight;
using MidaRo.Infrastructure;

namespace MidaRo.FrontEnd.TuneEditor
{
    public class EditAxisViewModel : ViewModelBase, IEditableObject
    {
        #region Private fields

        /// <summary>
        /// Holds either a TableData3D or a TableData2D; EndEdit picks the cast from Is3D, so this
        /// field and Is3D must always be set together.
        /// </summary>
        private TableData tableData;
        private readonly IUIContext uiContext;

        private string tableName;
        private bool is3D;
        private bool axisXEditable;
        private bool axisYEditable;
        private bool axisXShared;
        private IEnumerable<string> axisXSharedWithTables;
        private string axisXLabel;
        private string axisYLabel;
        private bool axisYShared;
        private IEnumerable<string> axisYSharedWithTables;
        private IEnumerable<EditAxisRowViewModel> axisX;
        private IEnumerable<EditAxisRowViewModel> axisY;
        /// <summary>
        /// Defaults to true and is passed unchanged to EditAxes or EditAxis when the edit is
        /// committed.
        /// </summary>
        private bool rescaleTable = true;

        #endregion

        #region Constructors

        public EditAxisViewModel(TableData3D tableData, IUIContext uiContext)
        {
            this.tableData = tableData;
            this.uiContext = uiContext;

            this.Is3D = true;
            this.TableName = tableData.Table.Name;

            // Both arrays come from the same axis entries, scaled values first and raw values
            // second, so they line up index by index.
            this.AxisX = new EditAxisRowViewModel[]
            {
                new EditAxisRowViewModel(tableData.AxisX.Select(ad => ad.ScaledValue).ToArray(), tableData.AxisX.Select(ad => ad.Value).ToArray())
            };
            this.AxisXEditable = tableData.Table.AxisXEditable;
            // An axis counts as shared only when it is also editable, so a read-only shared axis
            // shows no sharing list.
            this.AxisXShared = this.AxisXEditable && tableData.Table.AxisXShared;
            if (this.AxisXShared)
            {
                // Table names are sorted alphabetically; when the axis is not shared this stays
                // null.
                this.AxisXSharedWithTables = tableData.Table.AxisXSharedWithTables.Select(nc => nc.Name).OrderBy(n => n);
            }
            this.AxisXLabel = tableData.Table.AxisXLabel;
            var xAxisUnit = tableData.Table.AxisXUnits.LocalizedUnit.ToString();
            // The unit goes in brackets after the label, so "Speed" with unit "km/h" becomes
            // "Speed [km/h]"; an empty unit leaves the label unchanged.
            if (!string.IsNullOrEmpty(xAxisUnit))
            {
                this.AxisXLabel += " [" + xAxisUnit + "]";
            }

            this.AxisY = new EditAxisRowViewModel[]
            {
                new EditAxisRowViewModel(tableData.AxisY.Select(ad => ad.ScaledValue).ToArray(), tableData.AxisY.Select(ad => ad.Value).ToArray())
            };
            this.AxisYEditable = tableData.Table.AxisYEditable;
            this.AxisYShared = this.AxisYEditable && tableData.Table.AxisYShared;
            if (this.AxisYShared)
            {
                // With the null-conditional, a missing sharing list leaves AxisYSharedWithTables
                // null rather than throwing.
                this.AxisYSharedWithTables = tableData.Table.AxisYSharedWithTables?.Select(nc => nc.Name).OrderBy(n => n);
            }
            this.AxisYLabel = tableData.Table.AxisYLabel;
            var yAxisUnit = tableData.Table.AxisYUnits.LocalizedUnit.ToString();
            if (!string.IsNullOrEmpty(yAxisUnit))
            {
                this.AxisYLabel += " [" + yAxisUnit + "]";
            }
        }

        public EditAxisViewModel(TableData2D tableData, IUIContext uiContext)
        {
            this.tableData = tableData;
            this.uiContext = uiContext;

            this.Is3D = false;
            this.TableName = tableData.Table.Name;

            this.AxisX = new EditAxisRowViewModel[]
            {
                new EditAxisRowViewModel(tableData.Axis.Select(ad => ad.ScaledValue).ToArray(), tableData.Axis.Select(ad => ad.Value).ToArray())
            };
            // The 2D path never sets the Y fields, so AxisY stays null and AxisYEditable stays
            // false; EndEdit skips Y because Is3D is false.
            this.AxisXEditable = tableData.Table.AxisEditable;
            this.AxisXLabel = tableData.Table.AxisLabel;
            var zAxisUnit = tableData.Table.AxisUnits.LocalizedUnit.ToString();
            if (!string.IsNullOrEmpty(zAxisUnit))
            {
                this.AxisXLabel += " [" + zAxisUnit + "]";
            }
        }

        #endregion

        #region Properties

        public string TableName
        {
            get { return tableName; }
            private set
            {
                tableName = value;
            }
        }

        public bool Is3D
        {
            get { return is3D; }
            private set
            {
                is3D = value;
            }
        }

        public string AxisXName
        {
            get
            {
                // A 2D table's only axis is called Z, and this name appears in the validation
                // error text.
                return this.Is3D ? "X" : "Z";
            }
        }

        public string WindowTitle
        {
            get
            {
                return this.Is3D ? "Edit X and Y axes" : "Edit Z axis";
            }
        }

        public bool AxisXEditable
        {
            get { return axisXEditable; }
            private set
            {
                axisXEditable = value;
            }
        }

        public bool AxisYEditable
        {
            get { return axisYEditable; }
            private set
            {
                axisYEditable = value;
            }
        }

        public bool AxisXShared
        {
            get { return axisXShared; }
            private set
            {
                axisXShared = value;
            }
        }

        public IEnumerable<string> AxisXSharedWithTables
        {
            get { return axisXSharedWithTables; }
            private set
            {
                axisXSharedWithTables = value;
            }
        }

        public string AxisXLabel
        {
            get { return axisXLabel; }
            private set
            {
                axisXLabel = value;
            }
        }

        public string AxisYLabel
        {
            get { return axisYLabel; }
            private set
            {
                axisYLabel = value;
            }
        }

        public bool AxisYShared
        {
            get { return axisYShared; }
            private set
            {
                axisYShared = value;
            }
        }

        public IEnumerable<string> AxisYSharedWithTables
        {
            get { return axisYSharedWithTables; }
            private set
            {
                axisYSharedWithTables = value;
            }
        }

        public IEnumerable<EditAxisRowViewModel> AxisX
        {
            get { return axisX; }
            private set
            {
                axisX = value;
            }
        }

        public IEnumerable<EditAxisRowViewModel> AxisY
        {
            get { return axisY; }
            private set
            {
                axisY = value;
            }
        }

        /// <summary>
        /// This is the only property the dialog can change; it decides whether EndEdit asks the
        /// table to rescale its values to the new axes.
        /// </summary>
        public bool RescaleTable
        {
            get { return rescaleTable; }
            set
            {
                rescaleTable = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Nothing is captured here, because the initial values were already copied in the
        /// constructor and nothing is written until EndEdit.
        /// </summary>
        public void BeginEdit()
        {
        }

        /// <summary>
        /// An editable axis is converted to floats and must pass IsIncreasing; an axis that is not
        /// editable is passed as null. On a failed check the user sees a message and
        /// OperationCanceledException is thrown before anything is written. For example, {1, 3, 2}
        /// fails.
        /// </summary>
        public void EndEdit()
        {
            float[] newXAxis = null;
            if (this.AxisXEditable)
            {
                var axes = this.AxisX.First().Axis;
                // Each axis entry is cast to float, the element type the table's EditAxes and
                // EditAxis take.
                newXAxis = axes.Select(ad => (float)ad).ToArray();

                if (!newXAxis.IsIncreasing())
                {
                    this.uiContext.ShowErrorMessage(this.AxisXName + " axis is not increasing.");
                    throw new OperationCanceledException();
                }
            }

            // Y is checked before EditAxes runs, so a bad Y axis leaves the table untouched even
            // when X was valid.
            if (this.Is3D)
            {
                float[] newYAxis = null;
                if (this.AxisYEditable)
                {
                    var axes = this.AxisY.First().Axis;
                    newYAxis = axes.Select(ad => (float)ad).ToArray();

                    if (!newYAxis.IsIncreasing())
                    {
                        this.uiContext.ShowErrorMessage("Y axis is not increasing.");
                        throw new OperationCanceledException();
                    }
                }

                ((TableData3D)this.tableData).EditAxes(newXAxis, newYAxis, this.RescaleTable);
            }
            else
            {
                ((TableData2D)this.tableData).EditAxis(newXAxis, this.RescaleTable);
            }
        }

        /// <summary>
        /// No rollback is needed, because the table is only changed inside EndEdit.
        /// </summary>
        public void CancelEdit()
        {
        }

        #endregion
    }
}
