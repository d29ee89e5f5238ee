/*
 * Draws one log series onto a WPF DrawingVisual as a line with optional dots, and answers quick
 * hit tests against the same cached geometry. Render turns the data source's filtered points into
 * control coordinates and caches them in _screenPoints. The cache is keyed on control size,
 * visible time range and value-range scale, so a call with the same inputs only redraws. Rerender
 * replays the last size and range and runs when the source's visibility, highlight or colour
 * changes. FastHitTest reads the cache, so it reflects the last Render and finds nothing before
 * one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MidaRo.Business.Data.Logging;

namespace MidaRo.Charts
{
    public class LineSeriesDrawingVisual : DrawingVisual
    {
        /// <summary>
        /// Control-space points from the last rebuild, shared by drawing and FastHitTest.
        /// </summary>
        private readonly List<Point> _screenPoints = new List<Point>();

        private readonly LogSeriesDataSource _dataSource;

        /// <summary>
        /// Inputs of the last point conversion; a change in any of them, or an empty cache, forces
        /// Render to rebuild the points.
        /// </summary>
        private Size _lastControlSize;
        private Range _lastVisibleRange;
        private double _lastScale;
        /// <summary>
        /// Set by GetFilteredPoints; while true the dots are skipped and only the line is drawn.
        /// </summary>
        private bool _lastAnySampleClipped;

        private double _valueRangeScale;

        private TranslateTransform _translateTransform;
        private ScaleTransform _scaleTransform;

        public LineSeriesDrawingVisual(LogSeriesDataSource dataSource)
        {
            _dataSource = dataSource;
            dataSource.PropertyChanged += dataSourceOnPropertyChanged;

            TranslateTransform = new TranslateTransform();
            ScaleTransform = new ScaleTransform();

            var group = new TransformGroup();
            group.Children.Add(TranslateTransform);
            group.Children.Add(ScaleTransform);

            this.Transform = group;

            ValueRangeScale = 1.2;
        }

        public LogSeriesDataSource DataSource => _dataSource;

        public double ValueRangeScale
        {
            get { return _valueRangeScale; }
            set { _valueRangeScale = value; }
        }

        public Range VisibleValueRange
        {
            get { return DataSource.ValueRange.Scale(DataSource.ValueRange.MidPoint, ValueRangeScale); }
        }

        public TranslateTransform TranslateTransform
        {
            get { return _translateTransform; }
            private set { _translateTransform = value; }
        }

        public ScaleTransform ScaleTransform
        {
            get { return _scaleTransform; }
            private set { _scaleTransform = value; }
        }

        private void dataSourceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // An empty or null property name follows the INotifyPropertyChanged convention for
            // "all properties changed".
            if (string.IsNullOrEmpty(propertyChangedEventArgs.PropertyName))
            {
                Rerender();
            }
            else if (propertyChangedEventArgs.PropertyName == nameof(LogSeriesDataSource.IsVisible) ||
                     propertyChangedEventArgs.PropertyName == nameof(LogSeriesDataSource.IsHighlighted) ||
                     propertyChangedEventArgs.PropertyName == nameof(LogSeriesDataSource.LineColor))
            {
                Rerender();
            }
        }

        public void Rerender()
        {
            Render(_lastControlSize, _lastVisibleRange);
        }

        public void Render(Size controlSize, Range visibleTimeRange)
        {
            if (!DataSource.IsVisible)
            {
                // Opening and closing an empty drawing context wipes the previously drawn content.
                using (var dc = RenderOpen())
                {
                }
                return;
            }

            // Highlighted series use a 4-unit pen, others 2; freezing lets WPF share the pen.
            var pen = new Pen(_dataSource.LineColor.CloneCurrentValue(), DataSource.IsHighlighted ? 4 : 2);
            pen.Freeze();

            // Brushes that are not solid colours fall back to black as the base for the dot
            // colour.
            var baseColor = (_dataSource.LineColor is SolidColorBrush) ? (_dataSource.LineColor as SolidColorBrush).Color : Colors.Black;

            var pointBrush = new SolidColorBrush(Business.Visual.HSBColor.ShiftBrightness(baseColor, -70));
            pointBrush.Freeze();

            // Colour and highlight changes alone skip this block and reuse the cached points. If
            // filtering yields no points, the rebuild runs again on every call.
            if (controlSize != _lastControlSize || visibleTimeRange != _lastVisibleRange || ValueRangeScale != _lastScale || _screenPoints.Count == 0)
            {
                // Pads the fetch by one range length on each side, e.g. visible 100..200 fetches
                // 0..300, so lines run into the edges from off-screen points.
                var extendedVisibleTimeRange = new Range(visibleTimeRange.Min - visibleTimeRange.Length, visibleTimeRange.Max + visibleTimeRange.Length);
                var points = _dataSource.GetFilteredPoints(extendedVisibleTimeRange, controlSize.Width, out _lastAnySampleClipped);

                _screenPoints.Clear();

                foreach (var record in points)
                {
                    // Mapped against the unpadded range, so padded points land at negative X or
                    // beyond the width.
                    var screenPoint = record.DataToControl(controlSize, visibleTimeRange, VisibleValueRange);
                    _screenPoints.Add(screenPoint);
                }

                _lastVisibleRange = visibleTimeRange;
                _lastControlSize = controlSize;
                _lastScale = ValueRangeScale;
            }

            using (var dc = RenderOpen())
            {
                Point? lastScreenPoint = null;
                foreach (var screenPoint in _screenPoints)
                {
                    // Each point joins the previous one, so a single point draws no line.
                    if (lastScreenPoint != null)
                    {
                        dc.DrawLine(pen, lastScreenPoint.Value, screenPoint);
                    }

                    lastScreenPoint = screenPoint;
                }

                if (!_lastAnySampleClipped)
                {
                    foreach (var screenPoint in _screenPoints)
                    {
                        dc.DrawEllipse(pointBrush, null, screenPoint, 2.0, 2.0);
                    }
                }
            }
        }

        public bool FastHitTest(Point screenPoint)
        {
            if (!DataSource.IsVisible)
            {
                return false;
            }

            // Only the vertical translation is removed before comparing with cached coordinates; X
            // and the scale transform are used as given.
            screenPoint.Y -= TranslateTransform.Y;

            Point? lastPoint = null;
            foreach (var point in _screenPoints)
            {
                // A segment is tested only when its end point lies inside the last control size.
                // lastPoint still advances past off-screen points.
                if (point.X >= 0 && point.Y >= 0 && point.X <= _lastControlSize.Width && point.Y <= _lastControlSize.Height)
                {
                    if (lastPoint != null)
                    {
                        var distToSegment = DistToSegmentSquared(screenPoint, lastPoint.Value, point);
                        // The value is a squared distance, so 25 means within 5 units of the
                        // segment.
                        if (distToSegment <= 25)
                        {
                            return true;
                        }
                    }
                }

                lastPoint = point;
            }

            return false;
        }

        private double DistToSegmentSquared(Point p, Point v, Point w)
        {
            // https://stackoverflow.com/a/1501725
            var segment = w - v;
            // t locates the projection of p along v→w. Example: v(0,0), w(10,0), p(5,3) gives
            // t=0.5, projection (5,0), result 9.
            var t = ((p.X - v.X) * (segment.X) + (p.Y - v.Y) * (segment.Y)) / (segment.LengthSquared);

            // Clamping keeps the nearest point on the segment itself. Example: p(15,0) gives
            // t=1.5, which clamps to 1, so the projection is (10,0) and the result is 25.
            if (t < 0)
            {
                t = 0;
            }
            else if (t > 1)
            {
                t = 1;
            }

            var projection = v + t * (segment);

            return (p - projection).LengthSquared;
        }
    }
}
