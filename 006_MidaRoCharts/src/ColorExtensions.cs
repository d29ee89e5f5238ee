/*
 * Returns a new brush with the same color and an alpha scaled from level.
 */
using System.Windows.Media;

namespace MidaRo.Charts {
	public static class ColorExtensions {
		public static SolidColorBrush MakeTransparent(this SolidColorBrush brush, double level) {
			var color = brush.Color;
			color.A = (byte)(level * 255);
			return new SolidColorBrush(color);
		}
	}
}
