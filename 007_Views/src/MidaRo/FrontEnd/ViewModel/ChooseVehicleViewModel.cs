/*
 * Lists every vehicle and preselects the one whose IsActive is true, or else the first. The choice
 * takes effect only when EndEdit commits it as the current vehicle and broadcasts a
 * VehicleChangedMessage.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    public class ChooseVehicleViewModel : ViewModelBase, IEditableObject
    {
        public ChooseVehicleViewModel()
        {
            AllVehicles = VehicleManager.Instance.GetAllVehicles().Select(x => new VehicleViewModel(x)).ToArray();
            SelectedVehicle = AllVehicles.FirstOrDefault(x => x.IsActive) ?? AllVehicles.FirstOrDefault();
        }

        public IEnumerable<VehicleViewModel> AllVehicles { get; private set; }

        public VehicleViewModel SelectedVehicle { get; set; }

        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
            // With no vehicles SelectedVehicle is null and committing does nothing; since
            // BeginEdit and CancelEdit are empty, cancelling never touches the current vehicle.
            if (SelectedVehicle != null)
            {
                VehicleManager.Instance.CurrentVehicle = SelectedVehicle.Vehicle;
                MessengerInstance.Send(new VehicleChangedMessage());
            }
        }

        public void CancelEdit()
        {
        }
    }
}
