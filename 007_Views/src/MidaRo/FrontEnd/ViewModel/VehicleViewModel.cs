/*
 * Wraps a Vehicle for editing. Name and Notes are copied into observable fields on construction
 * and on CancelEdit, while VIN, Platform, ModelCode and IsActive read straight from the wrapped
 * vehicle. EndEdit writes Name and Notes back, saves the vehicle through the VehicleManager
 * singleton and, if it is the current vehicle, makes it current again and sends a
 * VehicleChangedMessage. Edits stay in the view model until EndEdit, so CancelEdit drops them by
 * reading the vehicle again.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    public class VehicleViewModel : ViewModelBase, IEditableObject
    {
        // This is the original object
        private Vehicle vehicle;

        public VehicleViewModel(Vehicle vehicle)
        {
            this.Vehicle = vehicle;

            this.FillValues();
        }

        public Vehicle Vehicle 
        {
            get { return this.vehicle; }
            private set { this.vehicle = value; } 
        }

        private string name;

        public string Name 
        { 
            get { return this.name; } 
            // MvvmLight's Set raises PropertyChanged only when the new value differs from the
            // stored one.
            set { this.Set(ref this.name, value); }
        }

        private string notes;
        public string Notes 
        { 
            get { return this.notes; }
            set { this.Set(ref this.notes, value); }
        }

        public string VIN
        {
            get { return this.Vehicle.VIN; }
        }

        public string Platform
        {
            // With no platform definition, shows the raw Platform value with " (Derived)"
            // appended.
            get { return this.Vehicle.PlatformDefinition?.Name ?? this.Vehicle.Platform + " (Derived)"; }
        }

        public string ModelCode
        {
            get { return this.Vehicle.ModelCode; }
        }

        public bool IsActive
        {
            get { return this.Vehicle.IsActive; }
        }

        private void FillValues()
        {
            this.Name = this.Vehicle.Name;
            this.Notes = this.Vehicle.Notes;
        }


        #region IEditableObject

        /// <summary>
        /// Nothing to snapshot here, because the vehicle keeps the committed values that CancelEdit
        /// reads back.
        /// </summary>
        public void BeginEdit()
        {
        }

        public void CancelEdit()
        {
            this.FillValues();
        }

        public void EndEdit()
        {
            // The vehicle is updated before UpdateVehicle runs, so the save includes these edits.
            this.Vehicle.Name = this.Name;
            this.Vehicle.Notes = this.Notes;

            VehicleManager vehicleManager = VehicleManager.Instance;

            vehicleManager.UpdateVehicle(this.Vehicle);

            // Matches by ID rather than by reference, so this instance replaces the manager's
            // current vehicle whenever the IDs are equal.
            if(this.Vehicle.ID == vehicleManager.CurrentVehicle.ID)
            {
                vehicleManager.CurrentVehicle = this.Vehicle;
                this.MessengerInstance.Send(new VehicleChangedMessage());
            }
        }

        #endregion
    }
}
