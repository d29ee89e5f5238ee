using System;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// A curve: one value at each point of one axis.
    /// </summary>
    public class TableData2D : TableData
    {
        private readonly AxisCellData[] axis;
        private readonly NumericCellData[] values;

        internal TableData2D(EditableTuneData owner, NumericTable table, AxisCellData[] axis, NumericCellData[] values)
            : base(owner, table)
        {
            this.axis = axis;
            this.values = values;
            foreach (NumericCellData cell in values.Concat(axis))
                cell.Owners.Add(this);
        }

        public new NumericTable Table
        {
            get { return (NumericTable)base.Table; }
        }

        public AxisCellData[] Axis
        {
            get { return this.axis; }
        }

        public int Size
        {
            get { return this.axis.Length; }
        }

        public IEnumerable<CellData> Values
        {
            get { return this.values; }
        }

        internal override IEnumerable<NumericCellData> Cells
        {
            get { return this.values.Concat(this.axis); }
        }

        internal override IEnumerable<AxisCellData[]> Axes
        {
            get { yield return this.axis; }
        }

        /// <summary>
        /// Sets the values between two columns on the straight line between theirs, by axis
        /// position.
        /// </summary>
        public void Interpolate(int c0, int c1)
        {
            int first = Math.Min(c0, c1), last = Math.Max(c0, c1);
            this.BeginUpdate();
            try
            {
                for (int c = first + 1; c < last; c++)
                {
                    double t = Interpolation.Fraction(this.axis[c].Scaled, this.axis[first].Scaled, this.axis[last].Scaled);
                    this.values[c].SetScaled(Interpolation.Linear(this.values[first].Scaled, this.values[last].Scaled, t));
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Gives the axis new points, in the unit shown to the user; null leaves it. With rescale,
        /// the values of every table on the axis are moved to the new points, so each curve keeps
        /// its shape.
        /// </summary>
        public void EditAxis(float[] newAxis, bool rescale)
        {
            if (newAxis != null)
                this.Owner.EditAxis(this.axis, FromDisplayUnit(newAxis, this.axis[0]), rescale);
        }

        internal override Func<double, double, double> Snapshot()
        {
            double[] x = Interpolation.Scaled(this.axis);
            double[] v = Interpolation.Scaled(this.values);
            return (px, py) => Interpolation.Curve(x, v, px);
        }

        internal override void Resample(Func<double, double, double> function)
        {
            for (int c = 0; c < this.values.Length; c++)
                this.values[c].SetScaled(function(this.axis[c].Scaled, 0.0));
        }
    }
}
