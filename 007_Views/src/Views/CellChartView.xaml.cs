using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MidaRo.FrontEnd.TuneEditor;

namespace Views
{
	public sealed partial class CellChartView : UserControl
	{
		public CellChartView()
		{
			InitializeComponent();
			// Category labels are cell.Value formatted with bpj, and heights come from
			// cell.Cell.Value. Items must be CellDataViewModel.
			ChartSeries.CategoryBinding = new GenericDataPointBinding<CellDataViewModel, string>
			{
				ValueSelector = ((CellDataViewModel cell) => cell.Value.ToString(TuneEditorViewModel.bpj))
			};
			ChartSeries.ValueBinding = new GenericDataPointBinding<CellDataViewModel, float>
			{
				ValueSelector = ((CellDataViewModel cell) => cell.Cell.Value)
			};
		}
	}
}
