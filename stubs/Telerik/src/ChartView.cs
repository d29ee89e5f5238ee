// Stand-in for Telerik UI for WPF (not served): the cartesian chart with its axes and a line
// series whose points come from its items through category and value bindings. The stand-in draws
// the series as a polyline scaled to the chart's size. Only the members the program uses are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    [ContentProperty("Series")]
    public class RadCartesianChart : Control
    {
        public RadCartesianChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (CartesianSeries series in e.NewItems ?? new CartesianSeries[0])
                    series.Chart = this;
                InvalidateVisual();
            };
        }

        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }

        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var pen = new Pen(Foreground ?? Brushes.Black, 1.0);
            foreach (CartesianSeries series in Series)
            {
                List<double> values = series.GetValues().ToList();
                if (values.Count < 2)
                    continue;
                double min = values.Min(), max = values.Max(), range = max > min ? max - min : 1.0;
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        var point = new Point(ActualWidth * i / (values.Count - 1), ActualHeight * (1.0 - (values[i] - min) / range));
                        if (i == 0)
                            context.BeginFigure(point, false, false);
                        else
                            context.LineTo(point, true, false);
                    }
                }
                drawingContext.DrawGeometry(null, pen, geometry);
            }
        }

        internal void Refresh() => InvalidateVisual();
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public abstract class CartesianAxis : FrameworkElement
    {
    }

    public class CategoricalAxis : CartesianAxis
    {
    }

    public class LinearAxis : CartesianAxis
    {
    }

    public abstract class DataPointBinding
    {
        public abstract object GetValue(object instance);
    }

    public class GenericDataPointBinding<TElement, TResult> : DataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }

        public override object GetValue(object instance)
        {
            return ValueSelector((TElement)instance);
        }
    }

    public abstract class CartesianSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(CartesianSeries), new PropertyMetadata(null, (d, e) => ((CartesianSeries)d).Changed()));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataPointBinding CategoryBinding { get; set; }

        public DataPointBinding ValueBinding { get; set; }

        internal IEnumerable<double> GetValues()
        {
            if (ItemsSource == null || ValueBinding == null)
                return Enumerable.Empty<double>();
            return ItemsSource.Cast<object>().Select(item => Convert.ToDouble(ValueBinding.GetValue(item)));
        }

        internal RadCartesianChart Chart { get; set; }

        private void Changed()
        {
            Chart?.Refresh();
        }
    }

    public class LineSeries : CartesianSeries
    {
    }
}
