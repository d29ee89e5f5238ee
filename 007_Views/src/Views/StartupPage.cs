/*
 * A start page whose two buttons open, through the dialog service, either the backup-and-flash
 * window or the flash-only window. When loaded, it asks the main window whether the first option
 * is allowed and, if not, shows a status label in its place.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class StartupPage : Page
    {
        public StartupPage()
        {
            InitializeComponent();
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            DialogService.GetInstance().ShowBackupAndFlashWindow(null);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            DialogService.GetInstance().ShowFlashOnlyWindow(null);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast requires the application's main window to be a MainWindow2; only the show
            // button and its label are hidden, so the flash-only button stays available.
            if (!((MainWindow2)Application.Current.MainWindow).IsAllowed())
            {
                StatusLabel.Visibility = Visibility.Visible;
                ShowButton.Visibility = Visibility.Collapsed;
                ShowLabel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
