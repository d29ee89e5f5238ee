/*
 * Groups table view models under one name and rolls up whether any of them differs from its
 * reference. The constructor subscribes to each table's PropertyChanged. A change to a table's
 * Data is re-raised as a change of IsDifferentFromReference. A null or empty property name,
 * meaning all of a table's properties changed, is forwarded as a null notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.TuneEditor
{
    internal class TableGroupViewModel : BaseViewModel
    {
        private string name;
        private IEnumerable<TableDataViewModel> tables;

        /// <summary>
        /// Subscribes once at construction. Tables has only a private setter, so the set of watched
        /// tables never changes afterwards.
        /// </summary>
        public TableGroupViewModel(string name, IEnumerable<TableDataViewModel> tables)
        {
            this.Name = name;
            this.Tables = tables;
            foreach (var table in tables)
            {
                table.PropertyChanged += new PropertyChangedEventHandler(this.table_PropertyChanged);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            private set
            {
                name = value;
            }
        }

        public IEnumerable<TableDataViewModel> Tables
        {
            get
            {
                return this.tables;
            }

            private set
            {
                tables = value;
            }
        }

        public bool IsDifferentFromReference
        {
            get
            {
                // False for an empty group. Otherwise it is true as soon as one table reports a
                // difference: flags false, true, false give true.
                return Tables.Any(table => table.IsDifferentFromReference);
            }
        }

        private void table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Data changes can alter the rollup, so other named properties are ignored.
            if (e.PropertyName == nameof(TableDataViewModel.Data))
            {
                OnPropertyChanged(nameof(IsDifferentFromReference));
            }
            else if (string.IsNullOrEmpty(e.PropertyName))
            {
                // An empty or null name means all of a table's properties changed, so the group
                // passes null on to signal the same for itself.
                OnPropertyChanged(null);
            }
        }
    }
}
