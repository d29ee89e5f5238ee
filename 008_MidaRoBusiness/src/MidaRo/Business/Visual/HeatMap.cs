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
            var brush = new SolidColorBrush(new HSBColor((1.0 - t) * 240.0, 100, 100, 255).ToColor());
            brush.Freeze();
            return brush;
        }
    }
}
