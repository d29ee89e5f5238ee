/*
 * Base view model for tune-editor tables. It keeps the table data, builds a matching
 * table-information view model, and relays selected PropertyChanged notifications from the data to
 * the view through a weak subscription. Derived view models read the data through the protected
 * field and add their own axis and row handling.
 */
namespace MidaRo.FrontEnd.TuneEditor
{
    using GalaSoft.MvvmLight;
    using System.Windows;
    using MidaRo.Business.Common;
    using MidaRo.Business.Data.ECU;
    using MidaRo.Business.Data.Tunes;
    class TableDataViewModel : ViewModelBase
    {
        protected TableData tableData;
        public TableDataViewModel(TableData tableData, IUIContext uiContext)
        {
            this.tableData = tableData;
            this.TableInformation = this.CreateTableInformationViewModel(tableData, uiContext);

            // Weak subscription, so the data object does not keep this view model alive.
            WeakEventManager<TableData, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(tableData, "PropertyChanged", tableData_PropertyChanged);
        }

        public TableInformationViewModel TableInformation { get; private set; }
        void tableData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only difference, modification and whole-object notifications are forwarded; any
            // other property name from the data is ignored here.
            if (e.PropertyName == "IsDifferentFromReference")
            {
                this.RaisePropertyChanged("IsDifferentFromReference");
                this.RaisePropertyChanged(nameof(this.Data));
            }
            else if (e.PropertyName == "IsModified")
            {
                this.RaisePropertyChanged("IsModified");
            }
            else if (string.IsNullOrEmpty(e.PropertyName))
            {
                // An empty name means every property changed, so it is passed on unchanged to
                // refresh all bindings.
                this.RaisePropertyChanged(string.Empty);
            }
        }

        public void BeginUpdate() => this.tableData.BeginUpdate();
        public void EndUpdate() => this.tableData.EndUpdate();

        /// <summary>
        /// The table's data; raised as changed when its difference from the reference may have
        /// changed, which the table group follows.
        /// </summary>
        public TableData Data => this.tableData;

        public string TableName => this.tableData.Table.Name;

        public string TableGroup => this.tableData.Table.FunctionalGroup;

        public bool IsModified => this.tableData.IsModified;

        public bool IsDifferentFromReference => this.tableData.IsDifferentFromReference;

        public string IconPath
        {
            get
            {
                if (this.tableData is TableData1D) return "/MidaRo.FrontEnd;component/Resources/Icons/table1d_256.png";
                if (this.tableData is TableData2D) return "/MidaRo.FrontEnd;component/Resources/Icons/table2d_256.png";
                if (this.tableData is TableData3D) return "/MidaRo.FrontEnd;component/Resources/Icons/table3d_256.png";
                if (this.tableData is TableDataBlockToggle) return "/MidaRo.FrontEnd;component/Resources/Icons/table_blocktoggle.png";
                // Any other table data type has no icon, and the view receives null.
                return null;
            }
        }

        private TableInformationViewModel CreateTableInformationViewModel(TableData tableData, IUIContext uiContext)
        {
            // Numeric tables get the numeric information view model; all other tables fall back to
            // the base one.
            if (tableData.Table is NumericTable numericTable)
            {
                return new NumericTableInformationViewModel(numericTable, uiContext);
            }

            return new TableInformationViewModel(tableData.Table, uiContext);
        }
    }
}
