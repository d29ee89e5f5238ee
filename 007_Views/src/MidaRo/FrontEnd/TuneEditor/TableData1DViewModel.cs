/*
 * Shows a table that holds a single value by wrapping the table's VariableValue in one cell view
 * model, which has no header value.
 */
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Common;

namespace MidaRo.FrontEnd.TuneEditor
{
    class TableData1DViewModel : TableDataViewModel
    {
        #region Private fields

        private CellDataViewModel value;

        #endregion

        #region Constructors

        public TableData1DViewModel(TableData1D tableData, IUIContext uiContext) : base(tableData, uiContext)
        {
            // Null is passed as the header value because a single-value table has no axis to
            // supply one.
            this.Value = new CellDataViewModel(this.TableData.VariableValue, null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base property with a typed view of the base tableData field; the cast holds
        /// because the constructor accepts only TableData1D.
        /// </summary>
        new private TableData1D TableData
        {
            get { return (TableData1D)this.tableData; }
        }

        public CellDataViewModel Value
        {
            get { return value; }
            private set
            {
                this.value = value;
            }
        }
        #endregion
    }
}
