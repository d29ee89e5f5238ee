using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// Linear interpolation over an increasing axis; points past its ends take the end value.
    /// </summary>
    internal static class Interpolation
    {
        public static double Fraction(double x, double x0, double x1)
        {
            return x1 == x0 ? 0.0 : (x - x0) / (x1 - x0);
        }

        public static double Linear(double y0, double y1, double t)
        {
            return y0 + (y1 - y0) * t;
        }

        /// <summary>
        /// The segment of the axis that x lies in (its lower index) and where in it (0..1).
        /// </summary>
        public static void Locate(IList<double> axis, double x, out int lower, out double t)
        {
            if (axis.Count == 1 || x <= axis[0])
            {
                lower = 0;
                t = 0.0;
                return;
            }
            if (x >= axis[axis.Count - 1])
            {
                lower = axis.Count - 2;
                t = 1.0;
                return;
            }
            lower = 0;
            while (x > axis[lower + 1])
                lower++;
            t = Fraction(x, axis[lower], axis[lower + 1]);
        }

        public static double Curve(IList<double> axis, IList<double> values, double x)
        {
            int i;
            double t;
            Locate(axis, x, out i, out t);
            return axis.Count == 1 ? values[0] : Linear(values[i], values[i + 1], t);
        }

        /// <summary>
        /// values[row, column], rows along axisY and columns along axisX.
        /// </summary>
        public static double Map(IList<double> axisX, IList<double> axisY, double[,] values, double x, double y)
        {
            int c, r;
            double tx, ty;
            Locate(axisX, x, out c, out tx);
            Locate(axisY, y, out r, out ty);
            int c1 = Math.Min(c + 1, axisX.Count - 1);
            int r1 = Math.Min(r + 1, axisY.Count - 1);
            double top = Linear(values[r, c], values[r, c1], tx);
            double bottom = Linear(values[r1, c], values[r1, c1], tx);
            return Linear(top, bottom, ty);
        }

        public static double[] Scaled(IEnumerable<NumericCellData> cells)
        {
            return cells.Select(c => c.Scaled).ToArray();
        }
    }
}
