using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;
using MidaRo.FrontEnd.TuneEditor;

namespace Views
{
    /// <summary>
    /// Edits the axes of a 2D or 3D table; OK commits the edit, Cancel rolls it back.
    /// </summary>
    public sealed partial class EditAxisWindow : EditableWindow
    {
        public EditAxisWindow(EditAxisViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
            AddPointColumns(AxisXGrid, viewModel.AxisX);
            AddPointColumns(AxisYGrid, viewModel.AxisY);
        }

        /// <summary>
        /// One column per point of the axis (a 2D table has no Y axis), headed by its stock value.
        /// </summary>
        private static void AddPointColumns(RadGridView grid, IEnumerable<EditAxisRowViewModel> axis)
        {
            EditAxisRowViewModel row = axis?.FirstOrDefault();
            for (int i = 0; row != null && i < row.Axis.Length; i++)
                grid.Columns.Add(new GridViewDataColumn { Header = row.StockAxis[i], DataMemberBinding = new Binding($"Axis[{i}].Value") });
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
