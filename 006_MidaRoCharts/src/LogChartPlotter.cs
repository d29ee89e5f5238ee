/*
 * A WPF element that draws log data series against a time axis, with a position marker and mouse
 * navigation. Its own visual collection holds a scrollable container, which in turn holds the
 * series container and the position line. Two ranges drive everything: the total range, set only
 * by FitToSeries, and the visible window, which the drag, wheel, pan and position-following code
 * move and which DoRender passes to every child visual. CurrentPosition is coerced into the total
 * range, so series should be added and FitToSeries called before the position or any navigation is
 * used. A click sets the position, a drag pans, the wheel zooms and hovering highlights a series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MidaRo.Charts
{
    public class LogChartPlotter : FrameworkElement, INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Holds only the scrollable container; VisualChildrenCount and GetVisualChild expose it to
        /// WPF as this element's single visual child.
        /// </summary>
        VisualCollection visuals;
        ScrollableContainerVisual scrollable;
        /// <summary>
        /// Receives one LineSeriesDrawingVisual per AddSeries call, in the same order as
        /// dataSources.
        /// </summary>
        SeriesContainerVisual series;
        PositionLineVisual positionLine;

        /// <summary>
        /// Kept parallel to the series children; FitToSeries reads Min and Max from it.
        /// </summary>
        List<LogSeriesDataSource> dataSources;

        /// <summary>
        /// rangeTotal is assigned only in FitToSeries and bounds the position, the drag and the
        /// pan; rangeVisible is the window currently drawn.
        /// </summary>
        Range rangeTotal;
        Range rangeVisible;

        /// <summary>
        /// The single series currently highlighted by hovering, or null.
        /// </summary>
        LineSeriesDrawingVisual highlightedSeries;

        /// <summary>
        /// A press followed by any move while the button is still down counts as a drag; a press
        /// and release with no move counts as a click.
        /// </summary>
        private bool mouseDown, isDragging;
        private Point mousedownPoint;
        /// <summary>
        /// Snapshot of the visible range at press time; each drag move shifts from this snapshot,
        /// so offsets are not applied on top of earlier ones.
        /// </summary>
        private Range referenceRangeVisible;

        private Random random = new Random();
        #endregion

        #region Constructor
        public LogChartPlotter()
        {
            // Passing this as parent makes the collection's visuals children of this element.
            visuals = new VisualCollection(this);

            scrollable = new ScrollableContainerVisual();
            visuals.Add(scrollable);

            series = new SeriesContainerVisual();
            scrollable.Children.Add(series);

            positionLine = new PositionLineVisual(this);
            scrollable.Children.Add(positionLine);

            dataSources = new List<LogSeriesDataSource>();

            // Clips the content that the drag translation pushes past the element's edges.
            ClipToBounds = true;
        }
        #endregion

        #region CurrentPositionProperty
        /// <summary>
        /// The change callback raises the routed event and requeries commands; the coerce callback
        /// clamps into LogTimeRange.
        /// </summary>
        public static readonly DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            nameof(CurrentPosition),
            typeof(double),
            typeof(LogChartPlotter),
            new UIPropertyMetadata(
                0.0,
                (d, args) =>
                {
                    ((LogChartPlotter)d).OnCurrentPositionChanged(new RoutedPropertyChangedEventArgs<double>((double)args.OldValue, (double)args.NewValue, CurrentPositionChangedEvent));
                    // Makes command bindings re-evaluate CanExecute against the new position.
                    CommandManager.InvalidateRequerySuggested();
                },
                (d, baseValue) =>
                {
                    // Example: with LogTimeRange 10..50, setting 60 stores 50 and setting 5 stores
                    // 10.
                    double current = (double)baseValue;
                    var plotter = (LogChartPlotter)d;
                    double clampedCurrent = current;
                    if (current < plotter.LogTimeRange.Min) clampedCurrent = plotter.LogTimeRange.Min;
                    else if (current > plotter.LogTimeRange.Max) clampedCurrent = plotter.LogTimeRange.Max;
                    return clampedCurrent;
                }
                )
            );
        #endregion

        /// <summary>
        /// Bubbles, so ancestors of the plotter can handle position changes.
        /// </summary>
        public static readonly RoutedEvent CurrentPositionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(CurrentPositionChanged),
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>),
            typeof(LogChartPlotter));

        public Range LogTimeRange
        {
            get { return rangeTotal; }
        }

        public Range VisibleRange
        {
            get { return rangeVisible; }
            // Every change of the visible window passes through here, so each one raises
            // PropertyChanged and requeries commands.
            private set
            {
                rangeVisible = value;
                OnPropertyChanged("VisibleRange");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        #region CurrentPosition
        public double CurrentPosition
        {
            get { return (double)GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        #endregion

        #region Events

        public event RoutedPropertyChangedEventHandler<double> CurrentPositionChanged
        {
            add { AddHandler(CurrentPositionChangedEvent, value); }
            remove { RemoveHandler(CurrentPositionChangedEvent, value); }
        }

        /// <summary>
        /// After raising the event, scrolls the window to bring the position back into view: past
        /// the left edge it sits at 20% of the width, past the right edge at 80%. Example: window
        /// 100..200 with position 50 gives 30..130, which is then kept within LogTimeRange.
        /// </summary>
        protected virtual void OnCurrentPositionChanged(RoutedPropertyChangedEventArgs<double> args)
        {
            RaiseEvent(args);

            if (CurrentPosition < VisibleRange.Min)
            {
                var oldRangeVisible = VisibleRange;
                var newRangeVisible = new Range(CurrentPosition - oldRangeVisible.Length * 0.2, CurrentPosition + oldRangeVisible.Length * 0.8);
                VisibleRange = newRangeVisible.KeepWithinRange(LogTimeRange);
                InvalidateVisual();
            }
            else if (CurrentPosition > VisibleRange.Max)
            {
                var newRangeVisible = new Range(CurrentPosition - VisibleRange.Length * 0.8, CurrentPosition + VisibleRange.Length * 0.2);
                VisibleRange = newRangeVisible.KeepWithinRange(LogTimeRange);
                InvalidateVisual();
            }
        }
        #endregion

        #region Range methods

        /// <summary>
        /// Passes 1/ratio to Scale around tickCenter, so a wheel ratio above 1 becomes a factor
        /// below 1; the result is limited to LogTimeRange with Coerce, while panning uses
        /// KeepWithinRange.
        /// </summary>
        internal void ScaleVisibleRange(double tickCenter, double ratio)
        {
            var scaledRange = rangeVisible.Scale(tickCenter, 1 / ratio);

            VisibleRange = scaledRange.Coerce(LogTimeRange);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Shows the union of all data sources, from the smallest Min to the largest Max, and makes
        /// it the total range as well.
        /// </summary>
        internal void FitToSeries()
        {
            var minTick = dataSources.Min(x => x.Min);
            var maxTick = dataSources.Max(x => x.Max);

            VisibleRange = new Range(minTick, maxTick);
            // Copies the bounds into a new Range, so the total range is not the object the
            // visible-range setter just stored.
            rangeTotal = new Range(rangeVisible.Min, rangeVisible.Max);

            this.InvalidateVisual();
        }
        #endregion

        #region Mouse and keyboard handling
        /// <summary>
        /// Only records the press; a click or a drag is decided later by the move and release
        /// handlers.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            mouseDown = true;
            isDragging = false;
            mousedownPoint = e.GetPosition(this);
            referenceRangeVisible = rangeVisible;
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // No move since the press: maps the pixel X into the visible range and sets the
            // position, which then goes through coercion.
            if (!isDragging)
            {
                var mouse = e.GetPosition(this);
                CurrentPosition = TransformExtensions.ControlToData(mouse.X, RenderSize.Width, rangeVisible);
            }
            else
            {
                // Ends a drag: VisibleRange already holds the shift, so the pixel translation is
                // reset to 0 and a redraw draws the content at the new range.
                Cursor = null;
                ReleaseMouseCapture();

                scrollable.TranslateTransform.X = 0;
                this.InvalidateVisual();
            }

            mouseDown = false;
            e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            var mouse = e.GetPosition(this);

            if (mouseDown)
            {
                isDragging = true;
                Cursor = Cursors.ScrollWE;

                CaptureMouse();

                // Dragging right makes delta negative and moves the window to earlier values.
                // Example: width 500, length 100, 50 px right gives a shift of -10.
                var delta = (mousedownPoint - mouse).X;
                double translate = delta / this.ActualWidth * rangeVisible.Length;
                var shifted = referenceRangeVisible.Shift(translate);

                VisibleRange = shifted.KeepWithinRange(rangeTotal);

                // Moves the drawn content by the pixel offset as live feedback while dragging; the
                // release handler resets it and redraws.
                scrollable.TranslateTransform.X = (mouse - mousedownPoint).X;
                e.Handled = true;
            }
            else
            {
                // Clears the previous highlight, then highlights the first series visual hit under
                // the mouse; the return stops the search after that first hit.
                if (highlightedSeries != null && highlightedSeries.DataSource.IsHighlighted)
                {
                    highlightedSeries.DataSource.IsHighlighted = false;
                    highlightedSeries = null;
                }

                foreach (var visual in series.Children.OfType<LineSeriesDrawingVisual>())
                {
                    if (visual.FastHitTest(mouse))
                    {
                        visual.DataSource.IsHighlighted = true;
                        highlightedSeries = visual;
                        return;
                    }
                };
            }
        }

        /// <summary>
        /// Hit-test callback for VisualTreeHelper.HitTest: moves the highlight to the first
        /// LineSeriesDrawingVisual hit and stops, ignoring any other visual.
        /// </summary>
        public HitTestResultBehavior MyHitTestResult(HitTestResult result)
        {
            if (result.VisualHit is LineSeriesDrawingVisual)
            {
                if (highlightedSeries != null && highlightedSeries.DataSource.IsHighlighted)
                {
                    highlightedSeries.DataSource.IsHighlighted = false;
                    highlightedSeries = null;
                }
                highlightedSeries = result.VisualHit as LineSeriesDrawingVisual;
                highlightedSeries.DataSource.IsHighlighted = true;
                return HitTestResultBehavior.Stop;
            }
            else
                return HitTestResultBehavior.Continue;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            var mouse = e.GetPosition(this);
            // Data value under the cursor, used as the fixed point of the zoom.
            double center = rangeVisible.Min + mouse.X / this.ActualWidth * rangeVisible.Length;

            // Delta / 120 is integer division: one notch gives 1.2 and two notches give 2.4. A
            // delta below one notch counts as one, so it never gives 0.
            double ratio = Math.Max(1, Math.Abs(e.Delta / Mouse.MouseWheelDeltaForOneLine)) * 1.2;

            // Scrolling down inverts the ratio, so one notch down gives 1/1.2.
            if (e.Delta < 0) ratio = 1 / ratio;

            this.ScaleVisibleRange(center, ratio);

            e.Handled = true;
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Clears both lists together to keep them parallel; ranges are not reset.
        /// </summary>
        internal void ClearSeries()
        {
            series.Children.Clear();
            dataSources.Clear();
        }

        /// <summary>
        /// Does not touch the ranges; FitToSeries must be called to include the new data.
        /// </summary>
        internal LineSeriesDrawingVisual AddSeries(LogSeriesDataSource dataSource)
        {
            dataSources.Add(dataSource);

            var dataSeries = new LineSeriesDrawingVisual(dataSource);
            series.Children.Add(dataSeries);
            return dataSeries;
        }

        /// <summary>
        /// xDelta is in data units, not pixels.
        /// </summary>
        internal void PanVisibleRange(double xDelta)
        {
            var range = VisibleRange.Shift(xDelta);

            VisibleRange = range.KeepWithinRange(LogTimeRange);
            InvalidateVisual();
        }
        #endregion

        #region Drawing handling
        /// <summary>
        /// Container first, then every line series, then the position line, all with the same size
        /// and visible range; inside the loop, series names each line visual, not the container
        /// field.
        /// </summary>
        private void DoRender(Size size)
        {
            series.Render(size, rangeVisible);
            foreach (var series in series.Children.OfType<LineSeriesDrawingVisual>())
            {
                series.Render(size, rangeVisible);
            }
            positionLine.Render(size, rangeVisible);
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        /// <summary>
        /// Child visuals are redrawn at arrange time; InvalidateVisual forces a new layout pass, so
        /// calls to it in this class end up here.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            DoRender(finalSize);
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {

            // The transparent fill makes the whole area hit-testable, so mouse events arrive over
            // empty areas too; the border is drawn after base.OnRender.
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(new Point(), RenderSize));
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(null, new System.Windows.Media.Pen(System.Windows.Media.Brushes.DarkGray, 1.0), new Rect(new Point(), RenderSize));
        }
        #endregion

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handler of the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">
        /// Name of the property on which change happened.
        /// </param>
        public void OnPropertyChanged(string propertyName)
        {
            // Returns early when there are no subscribers.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
