using System.Windows;
using System.Windows.Controls;
using MidaRo.Business.Vehicles;
using MidaRo.FrontEnd.ViewModel;

namespace Views
{
    /// <summary>
    /// The main window's diagnostics tab: the live dashboard of the current vehicle.
    /// </summary>
    public sealed partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
            // The gauge layout is kept with the vehicle; it is saved when the program exits, since
            // Unloaded is not raised then.
            Dispatcher.ShutdownStarted += (sender, e) =>
            {
                if (DataContext is DashboardViewModel dashboard && VehicleManager.Instance.CurrentVehicle != null)
                    dashboard.SaveState();
            };
        }

        /// <summary>The PID chosen in the catalogue goes into the first empty gauge slot.</summary>
        private void OnAddGaugeClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is DashboardViewModel dashboard && PIDCatalogue.SelectedItem is PIDViewModel pid)
                dashboard.InsertGaugeIntoFirstEmptySlot(pid.PID);
        }

        /// <summary>Customizes the PID the gauge shows.</summary>
        private void OnCustomizeGaugeClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is DashboardViewModel dashboard && ((FrameworkElement)sender).DataContext is PIDGaugeViewModel gauge)
                dashboard.CustomizePID(gauge.PIDViewModel.PID);
        }
    }
}
