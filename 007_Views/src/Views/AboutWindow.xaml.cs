using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;

namespace Views
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public sealed partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            // Any CloseAboutMessage sent through the default messenger closes this window, wherever it
            // was sent from.
            Messenger.Default.Register<CloseAboutMessage>(this, this.OnCloseMessage, false);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
            // Marking the event handled keeps the Hyperlink from also navigating after the default
            // browser has been opened.
            e.Handled = true;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the border opens the vendor site in the default browser.
            System.Diagnostics.Process.Start("https://www.vendor.example/");
        }

        private void OnCloseMessage(CloseAboutMessage message)
        {
            this.Close();
        }
    }
}
