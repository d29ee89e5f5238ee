using System.Windows;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// Window for editing the list of diagnostic trouble codes.
    /// </summary>
    public sealed partial class DtcListView : EditableWindow
    {
        /// <summary>
        /// The base window receives the view model before the XAML loads.
        /// </summary>
        internal DtcListView(DTCListViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // A true result makes EditableWindow end the edit, which keeps the ticked DTCs.
            DialogResult = true;
        }
    }
}
