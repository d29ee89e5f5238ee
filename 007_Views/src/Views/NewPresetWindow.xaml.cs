using System.Windows;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// Interaction logic for NewPresetWindow.xaml
    /// </summary>
    public sealed partial class NewPresetWindow : Window
    {
        /// <summary>
        /// Internal, so only this assembly can open the dialog, always with its view model.
        /// </summary>
        internal NewPresetWindow(NewDashboardPresetViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        /// <summary>Closes the dialog once the save command has run.</summary>
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(Close));
        }
    }
}
