using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A table that switches a block of the calibration on or off. The definitions file describes
    /// no such table yet, so EditableTuneData builds none.
    /// </summary>
    public class TableDataBlockToggle : TableData
    {
        internal TableDataBlockToggle(EditableTuneData owner, TableBase table, BaseCellData value)
            : base(owner, table)
        {
            this.VariableValue = value;
        }

        public BaseCellData VariableValue { get; private set; }

        internal override IEnumerable<NumericCellData> Cells
        {
            get { return Enumerable.Empty<NumericCellData>(); }
        }
    }
}
