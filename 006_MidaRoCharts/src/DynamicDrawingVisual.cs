/*
 * Drawing visual whose empty virtual Render subclasses override to redraw for a size and range.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace MidaRo.Charts {
	public class DynamicDrawingVisual : DrawingVisual {
		public virtual void Render(Size controlSize, Range visibleRange) {
		}
	}
}
