// Stand-in for Telerik UI for WPF (not served): the cartesian chart with its axes and a line
// series with its items and category and value bindings. The stand-in draws nothing. Only the
// members the program uses are here.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    [ContentProperty("Series")]
    public class RadCartesianChart : Control
    {
        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }

        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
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
    }

    public class GenericDataPointBinding<TElement, TResult> : DataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }
    }

    public abstract class CartesianSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(System.Collections.IEnumerable), typeof(CartesianSeries));

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataPointBinding CategoryBinding { get; set; }

        public DataPointBinding ValueBinding { get; set; }
    }

    public class LineSeries : CartesianSeries
    {
    }
}
