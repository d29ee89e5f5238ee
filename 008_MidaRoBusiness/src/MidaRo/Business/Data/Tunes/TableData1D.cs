using System.Collections.Generic;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A table of one value (a table without an axis in the definitions).
    /// </summary>
    public class TableData1D : TableData
    {
        private readonly NumericCellData value;

        internal TableData1D(EditableTuneData owner, NumericTable table, NumericCellData value)
            : base(owner, table)
        {
            this.value = value;
            value.Owners.Add(this);
        }

        public CellData VariableValue
        {
            get { return this.value; }
        }

        internal override IEnumerable<NumericCellData> Cells
        {
            get { yield return this.value; }
        }
    }
}
