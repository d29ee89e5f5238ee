/*
 * Edits the name and notes of the vehicle that VehicleManager holds as current. The constructor
 * copies both values into fields, so edits touch only this view model until Save writes them back
 * onto the current vehicle, has VehicleManager persist it and broadcasts a VehicleChangedMessage.
 * Saving is possible only while IsValid is true.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    class EditVehicleDetailsViewModel : FormViewModelBase
    {
        private string name;
        private string notes;
        private RelayCommand saveCommand;

        public EditVehicleDetailsViewModel()
        {
            // Both values are read once here, but Save looks up CurrentVehicle again, so it writes
            // to whichever vehicle is current at save time.
            var vehicle = VehicleManager.Instance.CurrentVehicle;
            name = vehicle.Name;
            notes = vehicle.Notes;
        }

        protected override IEnumerable<string> RequiredColumns
        {
            get
            {
                // Name is the only column listed; Notes is not among the required ones.
                return new[] { nameof(Name) };
            }
        }

        public string Name
        {
            get { return name; }
            set { Set(ref name, value, validateProperty: nameof(Name)); }
        }

        public string Notes
        {
            get { return notes; }
            set { Set(ref notes, value, validateProperty: nameof(Notes)); }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                    saveCommand = new RelayCommand(() => Save(), () => IsValid);

                return saveCommand;
            }
        }
        private void Save()
        {
            var vehicle = VehicleManager.Instance.CurrentVehicle;
            vehicle.Name = name;
            vehicle.Notes = notes;

            VehicleManager.Instance.UpdateVehicle(vehicle);
            MessengerInstance.Send(new VehicleChangedMessage());
        }


    }
}
