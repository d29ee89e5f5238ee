using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.OBDServices.Managers;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Vehicles
{
    /// <summary>
    /// The user's vehicles, kept in the local database, and the current one among them.
    /// </summary>
    public class VehicleManager
    {
        /// <summary>
        /// The CAN ids of the engine ECU for OBD requests (ISO 15765-4 physical addressing).
        /// </summary>
        private const uint EngineRequestId = 0x7E0;
        private const uint EngineResponseId = 0x7E8;

        private static VehicleManager instance;

        private Vehicle currentVehicle;
        private bool currentVehicleLoaded;

        internal VehicleManager()
        {
        }

        public static VehicleManager Instance
        {
            get { return instance ?? (instance = new VehicleManager()); }
        }

        /// <summary>
        /// Null when none is chosen. Setting it marks that vehicle as the current one in the
        /// database, so it is current again after a restart.
        /// </summary>
        public Vehicle CurrentVehicle
        {
            get
            {
                if (!this.currentVehicleLoaded)
                {
                    using (var context = new LocalDataContext())
                    {
                        this.currentVehicle = context.Vehicles.AsNoTracking().FirstOrDefault(v => v.IsActive);
                    }
                    this.currentVehicleLoaded = true;
                }
                return this.currentVehicle;
            }
            set
            {
                using (var context = new LocalDataContext())
                {
                    foreach (var vehicle in context.Vehicles)
                        vehicle.IsActive = value != null && vehicle.ID == value.ID;
                    context.SaveChanges();
                }
                if (value != null)
                    value.IsActive = true;
                this.currentVehicle = value;
                this.currentVehicleLoaded = true;
            }
        }

        /// <summary>
        /// Read afresh from the database on each call.
        /// </summary>
        public IEnumerable<Vehicle> GetAllVehicles()
        {
            using (var context = new LocalDataContext())
            {
                return context.Vehicles.AsNoTracking().ToArray();
            }
        }

        /// <summary>
        /// Stores a new vehicle; its ID is set afterwards.
        /// </summary>
        public void AddVehicle(Vehicle vehicle)
        {
            using (var context = new LocalDataContext())
            {
                vehicle.IsActive = false;
                context.Vehicles.Add(vehicle);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Writes all of the vehicle's values over the stored ones with the same ID. Whether it is
        /// the current vehicle stays as CurrentVehicle says; the current vehicle written through
        /// another instance becomes CurrentVehicle, so what was saved is what is read and written
        /// next.
        /// </summary>
        public void UpdateVehicle(Vehicle vehicle)
        {
            vehicle.IsActive = this.CurrentVehicle != null && this.CurrentVehicle.ID == vehicle.ID;
            using (var context = new LocalDataContext())
            {
                context.Vehicles.Update(vehicle);
                context.SaveChanges();
            }
            if (vehicle.IsActive)
                this.currentVehicle = vehicle;
        }

        /// <summary>
        /// Reads the VIN and the calibration ID of the connected car through the interface chosen
        /// in the settings (asking for one when none is), and finds platform and model by the
        /// calibration ID. A car whose VIN is stored already comes back as that vehicle
        /// (existingVehicle), with platform and model read again; otherwise a new, unsaved vehicle
        /// named by its VIN. Settings of older versions are to be moved to it (requiresMigration)
        /// when it is the first vehicle of all.
        /// </summary>
        public Vehicle IdentifyVehicle(IUIContext uiContext, out bool existingVehicle, out bool requiresMigration)
        {
            // With no interface chosen yet, the user is asked for one; declining cancels.
            IVehicleInterfaceDescription description = UserSettings.Current.HardwareInterface ?? uiContext.ShowChooseVehicleInterfaceWindow();
            if (description == null)
                throw new OperationCanceledException();

            string vin;
            string calibrationId;
            using (IVehicleInterface vehicleInterface = OpenEngineInterface(description))
            {
                var diagnostics = new DiagnosticServiceManager(vehicleInterface);
                vin = diagnostics.ReadVIN();
                calibrationId = diagnostics.ReadCalibrationID();
            }

            ModelDefinitionEntry model = PlatformDefinition.AvailablePlatforms
                .SelectMany(p => p.Models)
                .FirstOrDefault(m => m.EngineCodes.Contains(calibrationId));

            Vehicle[] vehicles = this.GetAllVehicles().ToArray();
            Vehicle vehicle = vehicles.FirstOrDefault(v => v.VIN == vin);
            existingVehicle = vehicle != null;
            requiresMigration = vehicles.Length == 0;
            if (vehicle == null)
                vehicle = new Vehicle { VIN = vin, Name = vin };

            // A calibration the definitions do not know keeps its ID as the model code, with no
            // platform.
            vehicle.Platform = model?.ModelDefinition.Platform.Code;
            vehicle.ModelCode = model?.ModelDefinition.ModelCode ?? calibrationId;
            return vehicle;
        }

        /// <summary>
        /// Opens the interface for OBD requests to the engine ECU; one that cannot be set up is
        /// closed again.
        /// </summary>
        internal static IVehicleInterface OpenEngineInterface(IVehicleInterfaceDescription description)
        {
            IVehicleInterface opened = VehicleInterfaceManager.CreateVehicleInterface(description);
            try
            {
                opened.Initialize(EngineRequestId, EngineResponseId);
            }
            catch
            {
                opened.Dispose();
                throw;
            }
            return opened;
        }
    }
}
