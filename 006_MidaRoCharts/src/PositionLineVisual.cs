using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MidaRo.Charts
{
	public class PositionLineVisual : DynamicDrawingVisual
	{
		private Pen pen;
		private Brush backgroundBrush;
		private Pen borderPen;
		private Size lastControlSize;
		private Range lastVisibleRange;
		private LogChartPlotter plotter;

        /// <summary>
        /// Initializes a new instance of the PositionLineVisual class.
        /// </summary>
        public PositionLineVisual(LogChartPlotter plotter)
		{
			// The pens and the brush are frozen so that they become read-only and WPF can share
			// them without tracking changes.
			this.pen = new Pen(Brushes.Black.MakeTransparent(0.5), 2);
			this.pen.Freeze();

			this.backgroundBrush = Brushes.White.MakeTransparent(0.3);
			this.backgroundBrush.Freeze();

			this.borderPen = new Pen(Brushes.Black.MakeTransparent(0.5), 1);
			this.borderPen.Freeze();

			this.plotter = plotter;
			// Position changes trigger a redraw only of this line, using the last size and range,
			// so the rest of the chart is not redrawn.
			plotter.CurrentPositionChanged += PositionChanged;
		}

		private void PositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Until the first full render the stored size and range are defaults, and a zero-length
			// range would make x not a number; that render draws the line.
			if (this.lastVisibleRange.Length == 0)
				return;
			Render(this.lastControlSize, this.lastVisibleRange);
		}

		#region Overrides of DynamicDrawingVisual

		public override void Render(Size controlSize, Range visibleRange)
		{
			using (DrawingContext dc = RenderOpen())
			{
				// Determine pixel from data set
				double x = plotter.CurrentPosition.DataToControl(controlSize.Width, visibleRange);
				dc.DrawLine(this.pen, new Point(x, 0), new Point(x, controlSize.Height));

				// Draw Text box for timestamp
				double time = plotter.CurrentPosition;
				// The "s" is a literal unit suffix; for example, 12.3456 is shown as "12.346 s".
				var ft = new FormattedText(time.ToString("0.### s"),
					CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
					new Typeface((FontFamily)Control.FontFamilyProperty.DefaultMetadata.DefaultValue,
						FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
					11, Brushes.Black, 1);

				// Fill background
				dc.DrawRoundedRectangle(this.backgroundBrush,
					this.borderPen,
					new Rect(new Point(x + 4, controlSize.Height - ft.Height - 10),
					new Size(ft.Width + 4, ft.Height + 4)), 5, 5);
				
				// Text
				dc.DrawText(ft, new Point(x + 6, controlSize.Height - ft.Height - 8));
			}

			// These are saved after drawing so that position-only redraws reuse the same geometry.
			this.lastControlSize = controlSize;
			this.lastVisibleRange = visibleRange;
		}
		#endregion
	}
}
