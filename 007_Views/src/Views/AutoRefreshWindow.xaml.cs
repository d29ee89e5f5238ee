/*
 * Runs the view model's auto-refresh for as long as the window is open. OnLoaded starts it with a
 * token from the window's own cancellation source, and OnClosed cancels that source. Cancelling
 * ends the refresh with an OperationCanceledException, which OnLoaded swallows. The window also
 * exposes its native handle through the WinForms IWin32Window interface.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls;
using MidaRo.FrontEnd.Settings;

namespace Views
{
    /// <summary>
    /// Interaction logic for AutoRefreshWindow.xaml
    /// </summary>
    public sealed partial class AutoRefreshWindow : Window, System.Windows.Forms.IWin32Window {
        private CancellationTokenSource cancellationSource = new CancellationTokenSource();
        
        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against it while the
        /// XAML loads. OnLoaded casts it to ChooseVehicleInterfaceViewModel, so passing any other
        /// type throws there.
        /// </summary>
        public AutoRefreshWindow(object dataContext)
        {
            this.DataContext = dataContext;
            this.InitializeComponent();
            
        }

        public IntPtr Handle
        {
            get
            {
                // Check http://stackoverflow.com/questions/14564740/invokerequired-not-found-in-wpf-form-for-rk7-relay-component
                // and http://stackoverflow.com/a/7206634 for how to get an IWin32Window from a WPF window.
                return new System.Windows.Interop.WindowInteropHelper(this).Handle;
            }
        }

        private async void OnLoaded(object sender, RoutedEventArgs e) {
            var viewModel = (ChooseVehicleInterfaceViewModel)this.DataContext;
            var cancellationToken = cancellationSource.Token;
            try {
                await viewModel.StartAutoRefreshAsync(cancellationToken);
            }
            
            catch (OperationCanceledException) {
            }
        }

        private void OnClosed(object sender, EventArgs e) {
            this.cancellationSource.Cancel();
        }


    }
}
