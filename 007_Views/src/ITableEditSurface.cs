/*
 * Describes a table editing surface that exposes header values, a numeric table, row view models,
 * an axis label, and flags for whether each axis differs from a reference. It also offers a
 * BeginUpdate/EndUpdate pair and horizontal, vertical and bilinear interpolation, each over a
 * range bounded by first and last row and first and last column.
 */
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.Measurement;
using MidaRo.FrontEnd.TuneEditor;

internal interface ITableEditSurface
{
    ConvertedValue[] HeaderValues { get; }

    bool AxisXDifferentFromReference { get; }

    bool AxisYDifferentFromReference { get; }

    NumericTable Table { get; }

    string AxisLabel { get; }

    RowDataViewModel[] Rows { get; }

    void BeginUpdate();

    void EndUpdate();

    void InterpolateHorizontally(int firstRow, int lastRow, int firstCol, int lastCol);

    void InterpolateVertically(int firstRow, int lastRow, int firstCol, int lastCol);

    void InterpolateBilinear(int firstRow, int lastRow, int firstCol, int lastCol);
}
