/*
 * Reads live emissions values by PID through a manager from the factory. The cast in the
 * constructor throws InvalidCastException if the factory returns a manager that is not an
 * IOBD2Manager.
 */
using System;
using MidaRo.Infrastructure.Common;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.OBDServices.Managers
{
    public class EmissionsDataLogger
    {
        private IOBD2Manager _manager;

        public EmissionsDataLogger(IVehicleInterface vehicleInterface)
        {
            _manager = (IOBD2Manager)OBDManagerFactory.CreateOBDManager(ServiceType.EmissionsDataLogger, vehicleInterface,
                CommunicationsMode.ISO15031);
        }

        public double GetEngineRPM()
        {
            var response = GetPID((byte)EmissionRelatedPID.EngineRPM);

            if (response.Length != 2)
                throw new FormatException(Localization.GetString(RK.RESPONSE_IS_INVALID));

            // The two bytes form a big-endian value in quarter-RPM units; for example, 0x1A 0xF8
            // gives 26*256+248 = 6904, divided by 4 = 1726 RPM.
            return ((response[0] * 256) + response[1]) / 4.0;
        }

        /// <summary>
        /// Returns the raw response without checking its length, which each caller must validate.
        /// </summary>
        private byte[] GetPID(byte pid)
        {
            _manager.SendPIDRequest(pid);
            _manager.EnsurePositiveResponse();
            return _manager.Response;
        }

        public enum EmissionRelatedPID: byte
        {
            EngineRPM = 0x0C,
        }
    }
}
