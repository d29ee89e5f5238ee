using System.Windows;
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
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
