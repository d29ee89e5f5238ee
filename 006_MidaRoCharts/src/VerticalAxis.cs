/*
 * Draws a vertical value axis beside one line series and lets the user move and zoom that series
 * from the axis. VerticalAxis binds its tooltip, foreground, visibility and background to the
 * series' data source. Hovering sets the source's highlight flag, and the background converter
 * turns that flag into a tinted brush. Dragging and the mouse wheel change the series visual's
 * TranslateTransform.Y and ValueRangeScale. OnRender reads these back to place and label the ticks
 * and resize the axis. An adorner draws a red line at the mouse height across the adorned element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using MidaRo.Business;

namespace MidaRo.Charts
{
    public class VerticalAxis : Control
    {
        /// <summary>
        /// Shared with the series visual: highlight, translation and scale changes made here are
        /// seen by whatever else uses the same source and visual.
        /// </summary>
        private LogSeriesDataSource source;
        private LineSeriesDrawingVisual seriesVisual;
        /// <summary>
        /// Only checked for null in OnRender; when it is null, the axis draws just its background.
        /// </summary>
        private LogChartPlotter plotter;

        /// <summary>
        /// Drag state, taken on button press so each move sets the translation from the press point
        /// instead of adding small steps.
        /// </summary>
        private bool dragging;
        private Point dragInitialMousePosition;
        private double dragInitialTranslation;

        public VerticalAxis(LineSeriesDrawingVisual seriesVisual, LogChartPlotter plotter)
        {
            this.seriesVisual = seriesVisual;
            this.source = seriesVisual.DataSource;
            this.plotter = plotter;

            this.Cursor = Cursors.ScrollNS;


            this.SetBinding(ToolTipProperty, new Binding { Source = this.source, Path = new PropertyPath(nameof(LogSeriesDataSource.ToolTip)) });
            this.SetBinding(ForegroundProperty, new Binding { Source = this.source, Path = new PropertyPath(nameof(LogSeriesDataSource.Foreground)) });
            this.SetBinding(VisibilityProperty, new Binding
            {
                Source = this.source,
                Path = new PropertyPath(nameof(LogSeriesDataSource.ShowInLog)),
                Mode = BindingMode.OneWay,
                Converter = new BooleanToVisibilityConverter(),
            });
            // Passing this control as the parameter lets the converter tint the background with
            // this axis's own Foreground.
            this.SetBinding(BackgroundProperty, new Binding
            {
                Source = this.source,
                Path = new PropertyPath(nameof(LogSeriesDataSource.IsHighlighted)),
                Converter = new VerticalAxisBackgroundConverter(),
                ConverterParameter = this
            });


        }


        /// <summary>
        /// Width starts at 30 until the first render sets it from the label widths; AffectsRender
        /// makes a background change from highlighting repaint the axis.
        /// </summary>
        static VerticalAxis()
        {
            WidthProperty.OverrideMetadata(typeof(VerticalAxis), new FrameworkPropertyMetadata(30.0));
            BackgroundProperty.OverrideMetadata(typeof(VerticalAxis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The background binding follows IsHighlighted, so this tints the axis while the
            // pointer is over it.
            source.IsHighlighted = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            source.IsHighlighted = false;
            base.OnMouseLeave(e);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragging = true;
            dragInitialMousePosition = e.GetPosition(this);
            dragInitialTranslation = seriesVisual.TranslateTransform.Y;
            // Capturing the mouse keeps move and up events coming when the pointer leaves the axis
            // during a drag.
            this.CaptureMouse();
            e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            if (dragging)
            {
                double dy = (p - dragInitialMousePosition).Y;
                // Example: start translation 5 and pointer 20 pixels lower gives Y = 25.
                seriesVisual.TranslateTransform.Y = dragInitialTranslation + dy;
                this.InvalidateVisual();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles release of any button, so the drag ends whichever button comes up.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            dragging = false;
            this.ReleaseMouseCapture();
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Losing the capture (another window, for example) ends the drag as a release does.
            dragging = false;
            base.OnLostMouseCapture(e);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // One notch (Delta 120) gives a factor of 1.2 and two notches give 2.4. Scrolling up
            // divides the value range scale by this factor, and scrolling down multiplies it, so
            // one notch down undoes one notch up. A delta below one notch counts as one, so the
            // scale is never 0.
            double scale = Math.Max(1, Math.Abs(e.Delta / Mouse.MouseWheelDeltaForOneLine)) * 1.2;
            if (e.Delta < 0)
            {
                scale = 1 / scale;
            }
            // Example: scale 2 and one notch up gives 2 / 1.2, about 1.67; one notch down gives 2
            // * 1.2 = 2.4.
            seriesVisual.ValueRangeScale = seriesVisual.ValueRangeScale / scale;

            seriesVisual.Rerender();
            this.InvalidateVisual();
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(this.Background, null, new Rect(new Point(), this.RenderSize));

            if (plotter != null)
            {
                Pen pen = new Pen(this.Foreground.CloneCurrentValue(), 1);
                pen.Freeze();

                double translate = this.seriesVisual.TranslateTransform.Y;
                var size = this.RenderSize;
                // The translation in pixels becomes a fraction of the height and then of the range
                // length: 50 pixels on a 200-pixel axis with range length 8 gives 0.25 and a value
                // shift of 2.
                double heightFactor = translate / size.Height;
                var visibleRange = this.seriesVisual.VisibleValueRange;
                double valueTranslate = heightFactor * visibleRange.Length;
                Range valueRange = this.seriesVisual.VisibleValueRange.Shift(valueTranslate);
                // Ticks come from the range before Mirror; the mirrored range is used only to map
                // tick positions to control Y.
                var ticks = TickProvider.GetTicks(valueRange, 10);
                valueRange = valueRange.Mirror();

                double maxTextSize = 0.0;
                // NaN marks that no major tick has been placed yet, so minor ticks start only
                // between the first and second ticks.
                double lastY = double.NaN;
                foreach (Tick tick in ticks)
                {
                    double y = tick.Position.DataToControl(this.RenderSize.Height, valueRange);
                    // Ticks and labels are drawn only inside the control, but y still becomes
                    // lastY, so minor ticks can run between an off-screen tick and a visible one.
                    if (y >= 0 && y <= this.RenderSize.Height)
                    {
                        drawingContext.DrawLine(pen, new Point(0, y), new Point(10, y));
                        FormattedText text = new FormattedText(tick.Position.ToString("E3"), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground, 1);
                        if (text.Width > maxTextSize) maxTextSize = text.Width;
                        drawingContext.DrawText(text,
                            new Point(11, y - text.Height / 2)
                        );
                    }
                    if (!double.IsNaN(lastY))
                    {
                        for (int i = 1; i < 10; i++)
                        {
                            // Nine minor ticks split each gap into tenths; from 100 to 200 they
                            // fall at 110 to 190, the one at 150 being 7 wide.
                            double minorY = lastY + ((y - lastY) * i / 10.0);
                            double tickWidth = (i == 5) ? 7 : 4;
                            if (minorY >= 0 && minorY <= this.RenderSize.Height)
                            {
                                drawingContext.DrawLine(pen, new Point(0, minorY), new Point(tickWidth, minorY));
                            }
                        }
                    }
                    lastY = y;
                }
                // Labels start at x 11, so the width leaves one pixel past the widest label.
                this.Width = 12 + maxTextSize;
            }

        }
    }

    public class VerticalAxisAdorner : Adorner
    {
        private Pen pen;

        public VerticalAxisAdorner(UIElement adornedElement)
          : base(adornedElement)
        {
            pen = new Pen(Brushes.Red, 1);
            pen.Freeze();
            // Not hit-testable, so the line never takes mouse input from the element it covers.
            this.IsHitTestVisible = false;
        }



        protected override void OnRender(DrawingContext drawingContext)
        {
            Point mousePosition = Mouse.GetPosition(this);
            // Uses the mouse position at render time, spanning the adorned element's full width.
            drawingContext.DrawLine(pen, new Point(0, mousePosition.Y), new Point(AdornedElement.RenderSize.Width, mousePosition.Y));
        }
    }

    public class VerticalAxisBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// Rejects anything other than a bool value, a Brush target and a Control parameter; when
        /// true, the parameter's Foreground must be a SolidColorBrush for the cast to succeed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is bool))
            {
                throw new ArgumentException("value must be a bool");
            }
            if (targetType != typeof(Brush))
            {
                throw new ArgumentException("targetType must be an Brush");
            }
            if (!(parameter is Control))
            {
                throw new ArgumentException("parameter must be a Control");
            }
            if ((bool)value)
            {
                // The foreground passes through MakeTransparent with 0.2.
                return ((SolidColorBrush)((Control)parameter).Foreground).MakeTransparent(0.2);
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The background binding only reads from the source, so converting back is never
            // needed.
            throw new NotSupportedException();
        }
    }

    public struct Tick
    {
        /// <summary>
        /// A data value, mapped to a control Y by DataToControl in OnRender.
        /// </summary>
        public double Position;
    }
}
