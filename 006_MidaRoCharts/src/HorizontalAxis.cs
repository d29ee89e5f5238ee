/*
 * Draws a horizontal tick axis with labeled major ticks and unlabeled minor ticks for the visible
 * range of an attached plotter. Setting Plotter moves the PropertyChanged subscription to the new
 * plotter, and any VisibleRange change invalidates the axis so that OnRender draws it again.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MidaRo.Charts {
	public class HorizontalAxis : Control {
		/// <summary>
		/// The static callback runs on every Plotter assignment, including a reset to null.
		/// </summary>
		public static DependencyProperty PlotterProperty = DependencyProperty.Register("Plotter", typeof(LogChartPlotter), typeof(HorizontalAxis), new PropertyMetadata(PlotterChanged));

		static HorizontalAxis() {
			// The default height is 30 pixels, which leaves room under the 10-pixel ticks for the
			// labels.
			HeightProperty.OverrideMetadata(typeof(HorizontalAxis), new FrameworkPropertyMetadata(30d));
		}

		public LogChartPlotter Plotter {
			get {
				return (LogChartPlotter)GetValue(PlotterProperty);
			}
			set { SetValue(PlotterProperty, value); }
		}

		private static void PlotterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var axis = (HorizontalAxis)d;
			var oldPlotter = e.OldValue as LogChartPlotter;
			if (oldPlotter != null) {
				// Detaching the old plotter stops its range changes from redrawing this axis.
				oldPlotter.PropertyChanged -= axis.PlotterChanged;
			}
			if (axis.Plotter != null) {
				axis.Plotter.PropertyChanged += axis.PlotterChanged;
			}
			axis.InvalidateVisual();
		}

		private void PlotterChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == (nameof(Plotter.VisibleRange))) {
				InvalidateVisual();
			}
		}

		protected override void OnRender(DrawingContext drawingContext) {
			base.OnRender(drawingContext);
			if (Plotter != null) {
				var pen = new Pen(Foreground, 1);
				pen.Freeze();
				var visibleRange = Plotter.VisibleRange;
				// The tick range is widened by one range length on each side, so 10..20 asks for
				// ticks in 0..30. Ticks just outside the view then anchor minor ticks at both
				// edges.
				var ticks = TickProvider.GetTicks(new Range(visibleRange.Min - visibleRange.Length, visibleRange.Max + visibleRange.Length), 30);              
				var prevTick = double.NaN;
				foreach (var tick in ticks) {
					var point = tick.Position.DataToControl(RenderSize.Width, visibleRange);
					// Major ticks outside the control get no line or label, but they still serve
					// as endpoints for the minor ticks.
					if (point >= 0 && point <= RenderSize.Width) {
						drawingContext.DrawLine(pen, new Point(point, 0), new Point(point, 10));
						var text = new FormattedText(tick.Position.ToString("0.0#"), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, 1);
						text.TextAlignment = TextAlignment.Center;
						drawingContext.DrawText(text, new Point(point, 11));
					}
					// Minor ticks need a previous major tick, so the first tick adds none. For
					// major ticks at 100 and 200, i = 5 gives 150, which is drawn 7 long.
					if (!double.IsNaN(prevTick)) {
						for (var i = 1; i < 10; i++) {
							var subpoint = prevTick + (point - prevTick) * i / 10;
							var length = i == 5 ? 7 : 4;
							if (subpoint >= 0 && subpoint <= RenderSize.Width) {
								drawingContext.DrawLine(pen, new Point(subpoint, 0), new Point(subpoint, length));
							}
						}
					}
					prevTick = point;
				}
			}
		}
	}
}
