using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// One row of a map (TableData3D): its cells along the X axis and its point of the Y axis.
    /// </summary>
    public class RowData
    {
        internal RowData(NumericTable table, NumericCellData[] values, CellData header)
        {
            this.Table = table;
            this.Values = values;
            this.Header = header;
        }

        public NumericTable Table { get; private set; }

        public NumericCellData[] Values { get; private set; }

        public CellData Header { get; private set; }
    }
}
