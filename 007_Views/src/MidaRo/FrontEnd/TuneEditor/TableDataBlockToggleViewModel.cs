/*
 * Exposes the single variable value of a block-toggle table to the editor, on top of the shared
 * table view model behaviour.
 */
namespace MidaRo.FrontEnd.TuneEditor
{
    using GalaSoft.MvvmLight.Command;
    using MidaRo.Business.Common;
    using MidaRo.Business.Data.ECU;
    using MidaRo.Business.Data.Measurement;
    using MidaRo.Business.Data.Tunes;
    class TableDataBlockToggleViewModel : TableDataViewModel
    {
        public TableDataBlockToggleViewModel(TableDataBlockToggle tableData, IUIContext uiContext)
            : base(tableData, uiContext)
        {
        }

        private TableDataBlockToggle TableData => (TableDataBlockToggle)this.tableData;
        public BaseCellData Value => this.TableData.VariableValue;
    }
}
