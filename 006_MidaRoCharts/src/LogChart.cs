/*
 * LogChart is a WPF control that charts a set of log series over time and lets the user step a
 * cursor through them, zoom, export the samples as CSV and save a picture of the chart. Its
 * template supplies a plotter, two stacked panels for vertical axes and a horizontal axis;
 * OnApplyTemplate picks these up, wires plotter mouse and position events, and then builds the
 * chart from Data. Each series is added to the plotter and gets its own vertical axis, placed
 * alternately on the left and right. Navigation and zoom run through commands bound once for the
 * whole class and handled in the nested CommandHandlers class, which reads and moves
 * plotter.CurrentPosition and the plotter's time ranges. The CanExecute handlers report false
 * until the template has supplied the plotter.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MidaRo.Charts {
  public class LogChart: Control {
    /// <summary>
    /// No change callback is registered here, so this class does not push this value to the
    /// plotter; the commands and OnDataChanged read and move plotter.CurrentPosition directly.
    /// </summary>
    public static readonly DependencyProperty CurrentPositionProperty = DependencyProperty.Register("CurrentPosition", typeof(double), typeof(LogChart));
    /// <summary>
    /// A new Data value is routed through the static callback to the instance OnDataChanged, which
    /// rebuilds the series and axes.
    /// </summary>
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IEnumerable<LogSeriesDataSource>), typeof(LogChart), new UIPropertyMetadata(OnDataChanged));
    public static readonly DependencyProperty ShowVerticalAxesProperty = DependencyProperty.Register("ShowVerticalAxes", typeof(bool), typeof(LogChart), new UIPropertyMetadata(true));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LogChart), new UIPropertyMetadata(String.Empty));
    /// <summary>
    /// Offset, in log time units, for one step command when the command has no parameter; jump
    /// commands move ten times this, so 1.0 with the default.
    /// </summary>
    public static readonly DependencyProperty PositionStepProperty = DependencyProperty.Register("PositionStep", typeof(double), typeof(LogChart), new UIPropertyMetadata(0.1d));
    /// <summary>
    /// When true, each step or jump also pans the visible range by the same offset, so the cursor
    /// keeps its place on screen.
    /// </summary>
    public static readonly DependencyProperty AutoScrollWhenSteppingProperty = DependencyProperty.Register("AutoScrollWhenStepping", typeof(bool), typeof(LogChart), new UIPropertyMetadata(false));
    /// <summary>
    /// The default style key makes WPF look up this control's template by its own type. Bindings
    /// registered for the class apply to every instance, and routed commands reaching a LogChart
    /// end in CommandHandlers. The jump commands reuse the step CanExecute checks. ZoomIn,
    /// SaveSnapshot and ToggleVerticalAxisVisibility have no CanExecute handler, so they are always
    /// enabled.
    /// </summary>
    static LogChart() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(LogChart), new FrameworkPropertyMetadata(typeof(LogChart)));
      BorderThicknessProperty.OverrideMetadata(typeof(LogChart), new FrameworkPropertyMetadata(new Thickness(1d)));
      BorderBrushProperty.OverrideMetadata(typeof(LogChart), new FrameworkPropertyMetadata(Brushes.Transparent));
      BackgroundProperty.OverrideMetadata(typeof(LogChart), new FrameworkPropertyMetadata(Brushes.White));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.StepBackwards, CommandHandlers.DoStepBackwards, CommandHandlers.CanDoStepBackwards));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.StepForward, CommandHandlers.DoStepForward, CommandHandlers.CanDoStepForward));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.JumpBackwards, CommandHandlers.DoJumpBackwards, CommandHandlers.CanDoStepBackwards));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.JumpForward, CommandHandlers.DoJumpForward, CommandHandlers.CanDoStepForward));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.GoToBeginning, CommandHandlers.DoGoToBeginning, CommandHandlers.CanDoGoToBeginning));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.GoToEnd, CommandHandlers.DoGoToEnd, CommandHandlers.CanDoGoToEnd));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.ZoomIn, CommandHandlers.DoZoomIn));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.ZoomOut, CommandHandlers.DoZoomOut, CommandHandlers.CanDoZoomOut));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.ZoomAll, CommandHandlers.DoZoomAll, CommandHandlers.CanDoZoomAll));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.SaveSnapshot, CommandHandlers.DoSaveSnapshot));
      CommandManager.RegisterClassCommandBinding(typeof(LogChart), new CommandBinding(LogChartCommands.ToggleVerticalAxisVisibility, CommandHandlers.DoToggleVerticalAxisVisibility));
    }

    /// <summary>
    /// Template parts; these stay null until OnApplyTemplate has run.
    /// </summary>
    private LogChartPlotter plotter;
    private StackPanel leftVerticalAxisPanel;
    private StackPanel rightVerticalAxisPanel;
    private HorizontalAxis horizontalAxis;

    /// <summary>
    /// Adorners over the axes, shown only while the mouse is over the plotter.
    /// </summary>
    private VerticalAxisAdorner leftVerticalAxisAdorner;
    private VerticalAxisAdorner rightVerticalAxisAdorner;
    private HorizontalAxisAdorner horizontalAxisAdorner;

    public double CurrentPosition {
      get => (double)GetValue(CurrentPositionProperty);
      set => SetValue(CurrentPositionProperty, value);
    }

    public IEnumerable<LogSeriesDataSource> Data {
      get => (IEnumerable<LogSeriesDataSource>)GetValue(DataProperty);
      set => SetValue(DataProperty, value);
    }

    private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((LogChart)d).OnDataChanged((IEnumerable<LogSeriesDataSource>)e.NewValue);

    /// <summary>
    /// Backing delegate for CurrentPositionChanged, filled by the add and remove accessors below.
    /// </summary>
    private RoutedPropertyChangedEventHandler<double> _CurrentPositionChanged;
    /// <summary>
    /// Add and remove use a compare-exchange loop: build the new combined delegate from the value
    /// just read, and store it only if the field still holds that value, otherwise retry.
    /// Concurrent subscriptions therefore never overwrite one another.
    /// </summary>
    public event RoutedPropertyChangedEventHandler<double> CurrentPositionChanged {
      add {
        RoutedPropertyChangedEventHandler<double> handler;
        RoutedPropertyChangedEventHandler<double> oldValue = _CurrentPositionChanged;
        do {
          handler = oldValue; 
          oldValue = System.Threading.Interlocked.CompareExchange(ref _CurrentPositionChanged, (RoutedPropertyChangedEventHandler<double>)Delegate.Combine(handler, value), handler);
        }
        while (oldValue != handler);
      }
      remove {
        RoutedPropertyChangedEventHandler<double> handler;
        RoutedPropertyChangedEventHandler<double> oldValue = _CurrentPositionChanged;
        do {
          handler = oldValue; 
          oldValue = System.Threading.Interlocked.CompareExchange(ref _CurrentPositionChanged, (RoutedPropertyChangedEventHandler<double>)Delegate.Remove(handler, value), handler);
        }
        while (oldValue != handler);
      }
    }

    public bool ShowVerticalAxes {
      get => (bool)GetValue(ShowVerticalAxesProperty);
      set => SetValue(ShowVerticalAxesProperty, value);
    }

    public string Title {
      get => (string)GetValue(TitleProperty);
      set => SetValue(TitleProperty, value);
    }

    public double PositionStep {
      get => (double)GetValue(PositionStepProperty);
      set => SetValue(PositionStepProperty, value);
    }

    public bool AutoScrollWhenStepping {
      get => (bool)GetValue(AutoScrollWhenSteppingProperty);
      set => SetValue(AutoScrollWhenSteppingProperty, value);
    }

    /// <summary>
    /// The panel and axis parts must exist in the template, since they are used right away; both
    /// panels get their Visibility from ShowVerticalAxes through a Boolean-to-Visibility converter.
    /// </summary>
    public override void OnApplyTemplate() {
      plotter = (LogChartPlotter)GetTemplateChild("PART_Plotter");

      leftVerticalAxisPanel = (StackPanel)GetTemplateChild("PART_LeftVerticalAxisPanel");
      rightVerticalAxisPanel = (StackPanel)GetTemplateChild("PART_RightVerticalAxisPanel");
      horizontalAxis = (HorizontalAxis)GetTemplateChild("PART_HorizontalAxis");
      leftVerticalAxisPanel.SetBinding(VisibilityProperty, new Binding() { Source = this, Path = new PropertyPath(ShowVerticalAxesProperty), Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
      rightVerticalAxisPanel.SetBinding(VisibilityProperty, new Binding() { Source = this, Path = new PropertyPath(ShowVerticalAxesProperty), Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });

      // Adorners start hidden and are attached only when an adorner layer exists above the
      // element; without one they are created but never drawn.
      leftVerticalAxisAdorner = new VerticalAxisAdorner(leftVerticalAxisPanel) { Visibility = Visibility.Hidden };
      var leftLayer = AdornerLayer.GetAdornerLayer(leftVerticalAxisPanel);
      if (leftLayer != null)
        leftLayer.Add(leftVerticalAxisAdorner);

      rightVerticalAxisAdorner = new VerticalAxisAdorner(rightVerticalAxisPanel) { Visibility = Visibility.Hidden };
      var rightLayer = AdornerLayer.GetAdornerLayer(rightVerticalAxisPanel);
      if (rightLayer != null)
        rightLayer.Add(rightVerticalAxisAdorner);

      horizontalAxisAdorner = new HorizontalAxisAdorner(horizontalAxis) { Visibility = Visibility.Hidden };
      var horizontalLayer = AdornerLayer.GetAdornerLayer(horizontalAxis);
      if (horizontalLayer != null)
        horizontalLayer.Add(horizontalAxisAdorner);

      plotter.MouseEnter += OnMouseEnterPlotter;
      plotter.MouseLeave += OnMouseLeavePlotter;
      plotter.MouseMove += OnMouseMovePlotter;
      // Position changes in the plotter are raised again as this control's CurrentPositionChanged,
      // with the plotter as sender.
      plotter.CurrentPositionChanged += OnCurrentPositionChanged;
      // Data set before the template was applied is shown now.
      OnDataChanged(Data);

      base.OnApplyTemplate();
    }

    /// <summary>
    /// The delegate is copied to a local, so the null check and the call use the same set of
    /// handlers even if one is removed in between.
    /// </summary>
    void OnCurrentPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      var handler = _CurrentPositionChanged;
      if (handler != null)
        handler(sender, e);
    }

    private void OnMouseLeavePlotter(object sender, MouseEventArgs e) {
      leftVerticalAxisAdorner.Visibility = Visibility.Hidden;
      rightVerticalAxisAdorner.Visibility = Visibility.Hidden;
      horizontalAxisAdorner.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Each move forces the three adorners to render again, so what they draw follows the pointer.
    /// </summary>
    private void OnMouseMovePlotter(object sender, MouseEventArgs e) {
      leftVerticalAxisAdorner.InvalidateVisual();
      rightVerticalAxisAdorner.InvalidateVisual();
      horizontalAxisAdorner.InvalidateVisual();
    }

    private void OnMouseEnterPlotter(object sender, MouseEventArgs e) {
      leftVerticalAxisAdorner.Visibility = Visibility.Visible;
      rightVerticalAxisAdorner.Visibility = Visibility.Visible;
      horizontalAxisAdorner.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Taking focus on any press lets keyboard gestures for the chart's commands reach this
    /// control.
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
      Focus();      
      base.OnPreviewMouseDown(e);
    }

    /// <summary>
    /// Bindings are cleared before the axis children are removed, so the old axes no longer follow
    /// this chart or its data. Before the template is applied there is nothing to update yet, and
    /// null data only clears the chart.
    /// </summary>
    private void OnDataChanged(IEnumerable<LogSeriesDataSource> data) {
      if (plotter == null)
        return;

      foreach (UIElement child in leftVerticalAxisPanel.Children)
        BindingOperations.ClearAllBindings(child);
      leftVerticalAxisPanel.Children.Clear();

      foreach (UIElement child in rightVerticalAxisPanel.Children)
        BindingOperations.ClearAllBindings(child);
      rightVerticalAxisPanel.Children.Clear();

      plotter.ClearSeries();
      if (data == null)
        return;

      // Axes alternate sides: with three series the first and third go left and the second goes
      // right.
      var switcher = true;
      foreach (var source in data) {
        var axis = new VerticalAxis(plotter.AddSeries(source), plotter);
        axis.FontSize = 11d;
        (switcher ? leftVerticalAxisPanel : rightVerticalAxisPanel).Children.Add(axis);
        switcher = !switcher;
      }

      // After the series are loaded the view is fitted to all of them and the cursor is reset to
      // time 0.
      plotter.FitToSeries();
      plotter.CurrentPosition = 0;
    }

    /// <summary>
    /// Picks the delimiter, number format, encoding and header layout used by ExportCSV.
    /// </summary>
    public enum CSVExportType {
      Standard = 1,
      VirtualDyno = 2,
      Excel = 3
    }

    /// <summary>
    /// Writes one row per time step with the time and each series' value at that time. It throws
    /// InvalidOperationException when Data is null or empty, and it reads the plotter's time range,
    /// so the template must already be applied.
    /// </summary>
    public void ExportCSV(string fileName, CSVExportType csvType) { 
      if (Data == null || !Data.Any())
        throw new InvalidOperationException("There is no data to export.");

      string delimiter;
      IFormatProvider formatProvider;

      // Excel export follows the current culture, for example ";" as delimiter and "1,5" as a
      // number in many European cultures; the other types always use "," and invariant numbers
      // such as "1.5".
      if (csvType == CSVExportType.Excel) {
        delimiter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        formatProvider = CultureInfo.CurrentCulture;
      } else {
        delimiter = ",";
        formatProvider = CultureInfo.InvariantCulture;
      }

      // VirtualDyno files are written as ASCII; the other types are written as UTF-8.
      var encoding = (csvType == CSVExportType.VirtualDyno ? System.Text.Encoding.ASCII : System.Text.Encoding.UTF8);
      // The smallest series step sets the row spacing, so the finest series is not undersampled:
      // steps 0.1 and 0.05 give rows every 0.05.
      var step = Data.Min(x => x.Step);

      using (var file = new StreamWriter(fileName, false, encoding)) {
        if (csvType == CSVExportType.VirtualDyno) {
          // .csv files exported from MidaRo must begin as follows:
          // Line 1 - Any Text OR Blank
          // Line 2 - Imperial OR Metric
          // Line 3 - Field Names
          file.WriteLine("MidaRo Log"); // Line 1
          // "Metric" fills the time column, so each series' units stand above its column of
          // values.
          file.WriteLine("Metric" + delimiter + string.Join(delimiter, Data.Select(x => x.EngineeringUnits))); // Line 2
          file.WriteLine("Time" + delimiter + string.Join(delimiter, Data.Select(x => x.Name))); // Line 3
        } else {
          // standard types just include headings
          file.WriteLine("Time" + delimiter + string.Join(delimiter, Data.Select(x => x.Name)));
        }

        // Rows run from the log's start to its end, both included when the steps reach the end
        // exactly: Min 0, Max 1 and step 0.25 give rows at 0, 0.25, 0.5, 0.75 and 1.
        for (var c = plotter.LogTimeRange.Min; c <= plotter.LogTimeRange.Max; c += step) {
          // Time is always written with three decimals in the chosen format, for example 0.250.
          file.Write(c.ToString("F3", formatProvider) + delimiter); // time value
          // Each series is sampled at the row time, in the same order as the header names.
          file.WriteLine(string.Join(delimiter, Data.Select(x => x.GetValue(c).ToString(formatProvider)))); // Values
        }
      }
    }

    /// <summary>
    /// Handlers for the class command bindings; the sender is always the LogChart that received the
    /// command.
    /// </summary>
    private static class CommandHandlers {
      /// <summary>
      /// Stepping back is allowed only while the cursor is after the start of the log.
      /// </summary>
      public static void CanDoStepBackwards(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.CurrentPosition > logChart.plotter.LogTimeRange.Min;
        else
          e.CanExecute = false;
      }

      public static void DoStepBackwards(object sender, ExecutedRoutedEventArgs e) {
        // A command parameter overrides PositionStep. It is written with a decimal point, so it
        // is parsed with the invariant culture, and throws if it is not a number.
        var step = e.Parameter == null ? ((LogChart)sender).PositionStep : Double.Parse(e.Parameter.ToString(), CultureInfo.InvariantCulture);
        
        DoChangeCurrentPosition((LogChart)sender, -step);
      }

      /// <summary>
      /// Shared by steps and jumps: the view is panned before the cursor moves, and the offset is
      /// applied as given, with no clamping done here.
      /// </summary>
      public static void DoChangeCurrentPosition(LogChart logChart, double offset) { 
        if (logChart.AutoScrollWhenStepping)
          logChart.plotter.PanVisibleRange(offset);
        logChart.plotter.CurrentPosition += offset;
      }

      /// <summary>
      /// A jump is ten steps, so with no parameter and the default step it moves back by 1.0.
      /// </summary>
      public static void DoJumpBackwards(object sender, ExecutedRoutedEventArgs e) {
        var step = e.Parameter == null ? ((LogChart)sender).PositionStep : Double.Parse(e.Parameter.ToString(), CultureInfo.InvariantCulture);
        
        DoChangeCurrentPosition((LogChart)sender, -step * 10);
      }

      /// <summary>
      /// Stepping forward is allowed only while the cursor is before the end of the log.
      /// </summary>
      public static void CanDoStepForward(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.CurrentPosition < logChart.plotter.LogTimeRange.Max;
        else
          e.CanExecute = false;
      }

      public static void DoStepForward(object sender, ExecutedRoutedEventArgs e) {
        // The same parameter parsing as a backward step; the offset is positive.
        var step = e.Parameter == null ? ((LogChart)sender).PositionStep : Double.Parse(e.Parameter.ToString(), CultureInfo.InvariantCulture);
        DoChangeCurrentPosition((LogChart)sender, step);
      }

      public static void DoJumpForward(object sender, ExecutedRoutedEventArgs e) {
        var step = e.Parameter == null ? ((LogChart)sender).PositionStep : Double.Parse(e.Parameter.ToString(), CultureInfo.InvariantCulture);
        
        DoChangeCurrentPosition((LogChart)sender, step * 10);
      }

      /// <summary>
      /// Enabled under the same condition as stepping back: the cursor is after the start of the
      /// log.
      /// </summary>
      public static void CanDoGoToBeginning(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.CurrentPosition > logChart.plotter.LogTimeRange.Min;
        else
          e.CanExecute = false;
      }

      public static void DoGoToBeginning(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        logChart.plotter.CurrentPosition = logChart.plotter.LogTimeRange.Min;
      }

      /// <summary>
      /// Enabled under the same condition as stepping forward: the cursor is before the end of the
      /// log.
      /// </summary>
      public static void CanDoGoToEnd(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.CurrentPosition < logChart.plotter.LogTimeRange.Max;
        else
          e.CanExecute = false;
      }

      public static void DoGoToEnd(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        logChart.plotter.CurrentPosition = logChart.plotter.LogTimeRange.Max;
      }

      /// <summary>
      /// Scales the visible range around the cursor by 1.2; zooming out uses the reciprocal, about
      /// 0.833, so one zoom in and one zoom out cancel.
      /// </summary>
      public static void DoZoomIn(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        logChart.plotter.ScaleVisibleRange(logChart.plotter.CurrentPosition, 1.2);
      }

      /// <summary>
      /// Zooming out is offered only while part of the log lies outside the visible range.
      /// </summary>
      public static void CanDoZoomOut(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.LogTimeRange.Length > logChart.plotter.VisibleRange.Length;
        else
          e.CanExecute = false;
      }

      public static void DoZoomOut(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        logChart.plotter.ScaleVisibleRange(logChart.plotter.CurrentPosition, 1d / 1.2);
      }

      public static void CanDoZoomAll(object sender, CanExecuteRoutedEventArgs e) {
        var logChart = (LogChart)sender;        
        if (logChart.plotter != null)
          e.CanExecute = logChart.plotter.LogTimeRange.Length > logChart.plotter.VisibleRange.Length;
        else
          e.CanExecute = false;
      }

      /// <summary>
      /// Fitting the view to the series restores the full log, which is why ZoomAll is enabled
      /// under the same condition as ZoomOut.
      /// </summary>
      public static void DoZoomAll(object sender, ExecutedRoutedEventArgs e) => ((LogChart)sender).plotter.FitToSeries();

      public static void DoToggleVerticalAxisVisibility(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        // The toggle reads the left panel only and sets both panels to match it. SetCurrentValue
        // keeps their binding to ShowVerticalAxes, which still shows or hides them afterwards.
        if (logChart.leftVerticalAxisPanel.Visibility == Visibility.Visible) {
          logChart.leftVerticalAxisPanel.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
          logChart.rightVerticalAxisPanel.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
        } else {
          logChart.leftVerticalAxisPanel.SetCurrentValue(VisibilityProperty, Visibility.Visible);
          logChart.rightVerticalAxisPanel.SetCurrentValue(VisibilityProperty, Visibility.Visible);
        }
      }

      /// <summary>
      /// Asks for a file name; nothing is rendered or written if the dialog is cancelled.
      /// </summary>
      public static void DoSaveSnapshot(object sender, ExecutedRoutedEventArgs e) {
        var logChart = (LogChart)sender;
        var dialog = new SaveFileDialog();
        
        dialog.Filter = "JPEG Files(*.JPG)|*.JPG|PNG Files(*.PNG)|*.PNG";
        
        if (dialog.ShowDialog() == true) {
          // Renders the whole control at 96 DPI; its actual size is truncated to whole pixels.
          var renderTarget = new RenderTargetBitmap((int)logChart.ActualWidth, (int)logChart.ActualHeight, 96d, 96d, PixelFormats.Default);
          renderTarget.Render(logChart);

          BitmapEncoder encoder;
          // FilterIndex is one-based, so 1 is the JPEG entry and any other index writes PNG.
          if (dialog.FilterIndex == 1)
            encoder = new JpegBitmapEncoder();
          else
            encoder = new PngBitmapEncoder();

          encoder.Frames.Add(BitmapFrame.Create(renderTarget));

          // File.Create replaces an existing file of the same name.
          using (var fileStream = File.Create(dialog.FileName))
            encoder.Save(fileStream);
        }
      }
    }
  }
}
