using MidaRo.Business.Data.Logging;
using MidaRo.OBDServices;
using MidaRo.OBDServices.Managers;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.Business.Commands.Logging
{
    /// <summary>
    /// Reads the current value of a PID from the engine ECU (OBD service 01) through the OBD
    /// services, for LoggingManager.
    /// </summary>
    public class ReadPIDCommand
    {
        private readonly IOBD2Manager manager;

        /// <summary>
        /// The interface must be initialized.
        /// </summary>
        public ReadPIDCommand(IVehicleInterface vehicleInterface)
        {
            this.manager = (IOBD2Manager)OBDManagerFactory.CreateOBDManager(ServiceType.EmissionsDataLogger, vehicleInterface, CommunicationsMode.ISO15031);
        }

        /// <summary>
        /// The value in the PID's unit, computed with the customization's parameters (null: the
        /// defaults). A negative answer ends in OBDNegativeResponseException.
        /// </summary>
        public double Execute(BasePID pid, PIDCustomization customization)
        {
            this.manager.SendPIDRequest((byte)pid.ID);
            this.manager.EnsurePositiveResponse();
            return pid.Decode(this.manager.Response, customization);
        }
    }
}
