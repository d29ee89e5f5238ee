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
			// Category labels are the cell's value formatted with CellChartLabelFormat, and heights are the
			// value. Items must be CellDataViewModel.
			ChartSeries.CategoryBinding = new GenericDataPointBinding<CellDataViewModel, string>
			{
				ValueSelector = ((CellDataViewModel cell) => cell.ConvertedValue.ToString(TuneEditorViewModel.CellChartLabelFormat))
			};
			ChartSeries.ValueBinding = new GenericDataPointBinding<CellDataViewModel, float>
			{
				ValueSelector = ((CellDataViewModel cell) => cell.ConvertedValue)
			};
		}
	}
}
