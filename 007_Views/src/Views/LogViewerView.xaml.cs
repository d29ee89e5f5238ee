/*
 * Code-behind for the log viewer: dragging the splitter resizes the log grid, and hovering a chart
 * series toggles its data source's IsHighlighted flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MidaRo.FrontEnd.ViewModel;
using MidaRo.FrontEnd.TuneEditor;
using MidaRo.Charts;

namespace Views
{
	/// <summary>
	/// Interaction logic for LogViewerView.xaml
	/// </summary>
	public sealed partial class LogViewerView : UserControl
	{
		private LogViewerViewModel GetViewModel() => DataContext as LogViewerViewModel;

		public LogViewerView()
		{
			InitializeComponent();
		}

		private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
		{
			// The new height is the rendered height plus the drag offset; e.g. 200 with a change
			// of -50 gives 150, while -250 would give -50 and is ignored.
			double height = LogGrid.ActualHeight + e.VerticalChange;
			if (height > 0.0)
			{
				LogGrid.Height = height;
			}
		}

		private void OnSeriesMouseEnter(object sender, MouseEventArgs e)
		{
			LineGraphViewModel lineGraphViewModel;
			// Senders whose DataContext is not a LineGraphViewModel are ignored.
			if ((lineGraphViewModel = ((FrameworkElement)sender).DataContext as LineGraphViewModel) != null)
			{
				lineGraphViewModel.DataSource.IsHighlighted = true;
			}
		}
		private void OnSeriesMouseLeave(object sender, MouseEventArgs e)
		{
			LineGraphViewModel lineGraphViewModel;
			if ((lineGraphViewModel = ((FrameworkElement)sender).DataContext as LineGraphViewModel) != null)
			{
				lineGraphViewModel.DataSource.IsHighlighted = false;
			}
		}
	}
}
