using System;
using System.Windows.Media;

namespace MidaRo.Business.Visual
{
    /// <summary>
    /// The colour of a table value between its limits: blue at the minimum through green to red at
    /// the maximum; values past the limits take the end colours.
    /// </summary>
    public static class HeatMap
    {
        public static Brush GetBrush(double value, double min, double max)
        {
            double t = max > min ? (value - min) / (max - min) : 0.5;
            if (double.IsNaN(t))
                t = 0.5;
            t = Math.Max(0.0, Math.Min(1.0, t));

            // Hue 240 (blue) down to 0 (red), full saturation and brightness.
            double hue = (1.0 - t) * 240.0;
            double sector = hue / 60.0;
            double x = 1.0 - Math.Abs(sector % 2.0 - 1.0);
            double r, g, b;
            if (sector < 1) { r = 1; g = x; b = 0; }
            else if (sector < 2) { r = x; g = 1; b = 0; }
            else if (sector < 3) { r = 0; g = 1; b = x; }
            else { r = 0; g = x; b = 1; }

            var brush = new SolidColorBrush(Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255)));
            brush.Freeze();
            return brush;
        }
    }
}
