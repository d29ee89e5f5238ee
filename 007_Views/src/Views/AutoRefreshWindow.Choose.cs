using System.Windows;
using MidaRo.FrontEnd.Settings;
using MidaRo.VehicleInterfaceWrappers;

namespace Views
{
    // The window that chooses the vehicle interface (ChooseVehicleInterfaceWindow in
    // DialogService): its view model lists the interfaces the filter accepts, refreshed until the
    // window closes, and OK saves the chosen one.
    public sealed partial class AutoRefreshWindow
    {
        public AutoRefreshWindow(IVehicleInterfaceEnumeratorFilter filter)
            : this(new ChooseVehicleInterfaceViewModel(DialogService.GetInstance(), filter))
        {
        }

        /// <summary>The interface chosen, or null.</summary>
        public IVehicleInterfaceDescription SelectedVehicleInterface =>
            ((ChooseVehicleInterfaceViewModel)DataContext).SelectedInterface?.VehicleInterfaceDescription;

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (SelectedVehicleInterface != null)
                DialogResult = true;
        }
    }
}
