/*
 * Holds a map as one flat row-major array of value cells plus its X and Y axis cells, and hands
 * each cell to the tune-wide change tracking. The constructor registers the map as an owner of
 * every value and axis cell, so any edit reaches the base class's OnCellChanged and then
 * DataChanged. The interpolation commands copy the selected block and then write the computed
 * cells inside BeginUpdate/EndUpdate, so listeners see a single change. Snapshot and Resample work
 * as a pair: Snapshot captures the current values as a bilinear function of the axes, and Resample
 * evaluates that function at the axes' new points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A map: values over an X axis (columns) and a Y axis (rows). Rows interpolate between
    /// columns (horizontally), columns between rows (vertically), a block between its corners
    /// (bilinear); each by axis position.
    /// </summary>
    public class TableData3D : TableData
    {
        private readonly AxisCellData[] axisX;
        private readonly AxisCellData[] axisY;
        private readonly NumericCellData[] values;

        internal TableData3D(EditableTuneData owner, NumericTable table, AxisCellData[] axisX, AxisCellData[] axisY, NumericCellData[] values)
            : base(owner, table)
        {
            this.axisX = axisX;
            this.axisY = axisY;
            this.values = values;
            // Cells also yields the axis cells, so editing an axis point marks this map as changed
            // too.
            foreach (NumericCellData cell in this.Cells)
                cell.Owners.Add(this);
            // Each RowData shares the map's own cell objects rather than copies, so an edit
            // through a row is an edit of the map.
            this.Rows = Enumerable.Range(0, axisY.Length)
                .Select(r => new RowData(table, Enumerable.Range(0, axisX.Length).Select(c => this.Cell(r, c)).ToArray(), axisY[r]))
                .ToArray();
        }

        public event EventHandler<DataChangedEventArgs> DataChanged;

        public new NumericTable Table
        {
            get { return (NumericTable)base.Table; }
        }

        public AxisCellData[] AxisX
        {
            get { return this.axisX; }
        }

        public AxisCellData[] AxisY
        {
            get { return this.axisY; }
        }

        public int SizeX
        {
            get { return this.axisX.Length; }
        }

        public int SizeY
        {
            get { return this.axisY.Length; }
        }

        /// <summary>
        /// In Y axis order.
        /// </summary>
        public RowData[] Rows { get; private set; }

        internal override IEnumerable<NumericCellData> Cells
        {
            get { return this.values.Concat(this.axisX).Concat(this.axisY); }
        }

        internal override IEnumerable<AxisCellData[]> Axes
        {
            get { return new[] { this.axisX, this.axisY }; }
        }

        public void InterpolateHorizontally(int r0, int r1, int c0, int c1)
        {
            this.Interpolate(r0, r1, c0, c1, true, false);
        }

        public void InterpolateVertically(int r0, int r1, int c0, int c1)
        {
            this.Interpolate(r0, r1, c0, c1, false, true);
        }

        public void InterpolateBilinear(int r0, int r1, int c0, int c1)
        {
            this.Interpolate(r0, r1, c0, c1, true, true);
        }

        /// <summary>
        /// New points for either axis (null leaves it), in the units shown to the user. With
        /// rescale, the values of every table on a changed axis are moved to the new points.
        /// </summary>
        public void EditAxes(float[] newAxisX, float[] newAxisY, bool rescale)
        {
            // Each axis is converted from the unit of its first point, and X is handed to the
            // owner before Y.
            if (newAxisX != null)
                this.Owner.EditAxis(this.axisX, FromDisplayUnit(newAxisX, this.axisX[0]), rescale);
            if (newAxisY != null)
                this.Owner.EditAxis(this.axisY, FromDisplayUnit(newAxisY, this.axisY[0]), rescale);
        }

        /// <summary>
        /// x, y and v are copies made now, so later edits to the axes or values leave the returned
        /// function unchanged.
        /// </summary>
        internal override Func<double, double, double> Snapshot()
        {
            double[] x = Interpolation.Scaled(this.axisX);
            double[] y = Interpolation.Scaled(this.axisY);
            var v = new double[y.Length, x.Length];
            for (int r = 0; r < y.Length; r++)
                for (int c = 0; c < x.Length; c++)
                    v[r, c] = this.Cell(r, c).Scaled;
            // Map takes the end value for points beyond either axis, so new points outside the old
            // range repeat the edge values.
            return (px, py) => Interpolation.Map(x, y, v, px, py);
        }

        /// <summary>
        /// SetScaled rounds each result to a storable raw value and ignores the table's safe
        /// limits.
        /// </summary>
        internal override void Resample(Func<double, double, double> function)
        {
            for (int r = 0; r < this.axisY.Length; r++)
                for (int c = 0; c < this.axisX.Length; c++)
                    this.Cell(r, c).SetScaled(function(this.axisX[c].Scaled, this.axisY[r].Scaled));
        }

        /// <summary>
        /// The base class calls this from OnCellChanged, EndUpdate and NotifyAllChanged.
        /// </summary>
        internal override void OnDataChanged()
        {
            this.DataChanged?.Invoke(this, new DataChangedEventArgs());
        }

        private NumericCellData Cell(int row, int column)
        {
            // Row-major: with SizeX 4, row 2 and column 1 give index 9, so values must hold SizeX
            // × SizeY cells.
            return this.values[row * this.axisX.Length + column];
        }

        /// <summary>
        /// Every cell of the block between the given rows and columns but its corners gets the
        /// value on the lines (or the surface) between the corners; an unused direction keeps each
        /// row's or column's own ends.
        /// </summary>
        private void Interpolate(int r0, int r1, int c0, int c1, bool horizontally, bool vertically)
        {
            int top = Math.Min(r0, r1), bottom = Math.Max(r0, r1);
            int left = Math.Min(c0, c1), right = Math.Max(c0, c1);
            // The copy is sized to the whole map so it can be indexed by map coordinates, though
            // only the block is filled. Every result is read from this copy, so it depends only on
            // the block's original values and not on the order of the writes.
            double[,] before = new double[this.axisY.Length, this.axisX.Length];
            for (int r = top; r <= bottom; r++)
                for (int c = left; c <= right; c++)
                    before[r, c] = this.Cell(r, c).Scaled;

            this.BeginUpdate();
            try
            {
                for (int r = top; r <= bottom; r++)
                {
                    for (int c = left; c <= right; c++)
                    {
                        // Fraction gives 0 when both ends have the same axis value, as with a
                        // one-column block, so such a cell takes the left end. Example: ends at
                        // 1000 and 3000 with values 10 and 30; at 1500, tx = 0.25 and the cell
                        // becomes 15.
                        double tx = Interpolation.Fraction(this.axisX[c].Scaled, this.axisX[left].Scaled, this.axisX[right].Scaled);
                        double ty = Interpolation.Fraction(this.axisY[r].Scaled, this.axisY[top].Scaled, this.axisY[bottom].Scaled);
                        double value;
                        // Bilinear mode uses only the four corners: it first interpolates along
                        // the top and bottom edges by tx, then between those two results by ty.
                        if (horizontally && vertically)
                            value = Interpolation.Linear(
                                Interpolation.Linear(before[top, left], before[top, right], tx),
                                Interpolation.Linear(before[bottom, left], before[bottom, right], tx), ty);
                        else if (horizontally)
                            value = Interpolation.Linear(before[r, left], before[r, right], tx);
                        else
                            value = Interpolation.Linear(before[top, c], before[bottom, c], ty);
                        this.Cell(r, c).SetScaled(value);
                    }
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }
    }
}
