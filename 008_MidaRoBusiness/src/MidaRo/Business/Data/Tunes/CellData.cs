using System.ComponentModel;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A cell of a numeric table: it knows whether it changed since the last save and whether it
    /// differs from the reference the editor compares against (stock, last saved, another tune).
    /// PropertyChanged is raised with a null name when anything about the cell changed.
    /// </summary>
    public abstract class CellData : BaseCellData, INotifyPropertyChanged
    {
        protected CellData(NumericTable ownerTable)
        {
            this.OwnerTable = ownerTable;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public NumericTable OwnerTable { get; private set; }

        public abstract bool IsModified { get; }

        public abstract bool IsDifferentFromReference { get; }

        public abstract void ResetToReference();

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
