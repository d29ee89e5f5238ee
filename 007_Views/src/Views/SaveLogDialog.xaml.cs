using System.Windows;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// Names a recorded log (save) or drops it (discard).
    /// </summary>
    public sealed partial class SaveLogDialog : Window
    {
        internal SaveLogDialog(SaveLogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>Either button closes the dialog once its command has run.</summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(Close));
        }
    }
}
