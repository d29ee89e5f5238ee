using System.Windows;
using System.Windows.Media;

namespace MidaRo.Charts
{
	/// <summary>
	/// Stores a cached series container with grid lines.
	/// </summary>
	public class SeriesContainerVisual : DynamicDrawingVisual
	{
		#region Instance Fields
		private Pen gridLinePen;
		#endregion
		#region Construction
		/// <summary>
		/// Initializes a new instance of the SeriesContainerVisual class.
		/// </summary>
		public SeriesContainerVisual()
		{
			this.gridLinePen = new Pen(Brushes.LightGray, 1);
			this.gridLinePen.Freeze();
		}
		#endregion
		#region Overrides of DynamicDrawingVisual
		
		/// <summary>
		/// Renders the specified series container using the specified transform.
		/// </summary>
		public override void Render(Size controlSize, Range visibleRange)
		{
			// Draw extended TimeRange to smoothen panning while in-between renders.
			var cacheTimeRange = new Range
			{
				Min = visibleRange.Min - visibleRange.Length,
				Max = visibleRange.Max + visibleRange.Length
			};

            using (DrawingContext dc = RenderOpen())
			{
				// Vertical subsections
				foreach (Tick grid in TickProvider.GetTicks(cacheTimeRange, 30))
				{
                    // Positions are mapped against visibleRange, not the cache range, so the
                    // cached lines fall at negative x or beyond the width.
                    double pos = grid.Position.DataToControl(controlSize.Width, visibleRange);
					dc.DrawLine(this.gridLinePen, new Point(pos, 0), new Point(pos, controlSize.Height));
				}

				// Horizontal subsections
				for (int i = 1; i < 10; ++i)
				{
					double y = i * controlSize.Height / 10;
					// Horizontal lines also span the widened area, from minus one width to two
					// widths.
					dc.DrawLine(this.gridLinePen, new Point(-controlSize.Width, y), new Point(controlSize.Width * 2, y));
				}
			}
        }

        #endregion
    }
}
