/*
 * Converts chart data coordinates into control pixel positions and back, scaling linearly so that
 * a data range spans the control's width or height.
 */
using System;
using System.Windows;
using MidaRo.Business.Data.Logging;

namespace MidaRo.Charts
{
	/// <summary>
	/// Extension methods for transforms between the Cartesian plane and control's space.
	/// </summary>
	public static class TransformExtensions
    {
		public static Point DataToControl(this PIDDataRecord dataPoint, Size controlSize, Range horizontalDataRange, Range verticalDataRange)
		{
			// Find absolute X and Y
			double time = dataPoint.Time;
			double value = dataPoint.Value.Value;

			double relX = controlSize.Width * (time - horizontalDataRange.Min) / horizontalDataRange.Length;
			// The vertical axis is inverted: a value at verticalDataRange.Max lands at y 0 (the
			// top) and Min lands at the control's full height.
			double relY = controlSize.Height * (verticalDataRange.Max - value) / verticalDataRange.Length;

			return new Point(relX, relY);
		}

		public static double DataToControl(this double position, double visualLength, Range dataRange) => (visualLength * (position - dataRange.Min)) / dataRange.Length;

		/// <summary>
		/// Inverse of the double DataToControl: with a width of 200 over the range 0..10, pixel 100
		/// maps back to 5.
		/// </summary>
		public static double ControlToData(this double position, double visualLength, Range dataRange) => dataRange.Min + (dataRange.Length * position) / visualLength;
    }
}
