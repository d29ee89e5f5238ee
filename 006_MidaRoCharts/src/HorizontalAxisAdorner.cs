/*
 * Draws a red vertical line through the current mouse X across the adorned element's full height.
 * It reads the mouse position only when it renders, and it takes no hit tests, so input passes
 * through.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MidaRo.Charts {
	public class HorizontalAxisAdorner : Adorner {
		private Pen pen;

		public HorizontalAxisAdorner(UIElement adornedElement): base(adornedElement) {
			pen = new Pen(Brushes.Red, 1);
			pen.Freeze();
			IsHitTestVisible = false;
		}

		protected override void OnRender(DrawingContext drawingContext) {
			var mousePosition = Mouse.GetPosition(this);
			drawingContext.DrawLine(pen, new Point(mousePosition.X, 0), new Point(mousePosition.X, AdornedElement.RenderSize.Height));
		}
	}
}
