/*
 * Reads the vehicle's VIN and calibration ID through an OBD2 manager in ISO 15031 mode. Each read
 * sends one command, requires a positive response, drops the first response byte and decodes the
 * remaining bytes as ASCII text.
 */
using System.Linq;
using System.Text;
using MidaRo.Infrastructure.Common;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.OBDServices.Managers
{
    public class DiagnosticServiceManager
    {
        private IOBDManager _manager;

        public DiagnosticServiceManager(IVehicleInterface vehicleInterface)
        {
            _manager = OBDManagerFactory.CreateOBDManager(ServiceType.OBD2, vehicleInterface,
                CommunicationsMode.ISO15031);
        }

        public string ReadVIN()
        {
            _manager.ExecuteCommand(CommandType.ReadVehicle.VINNumber);
            _manager.EnsurePositiveResponse();
            var response = _manager.Response;
            // The length check below applies only after this first byte has been removed.
            response = response.Skip(1).ToArray();
            if (response.Length != 17)
                throw new OBDManagerException(Localization.GetString(RK.VIN_NUMBER_IS_INVALID));
            // Only bytes before the first 0x00 are kept, so a VIN padded with zeros decodes
            // shorter; for example, 15 characters followed by two zero bytes gives a 15-character
            // string.
            response = response.TakeWhile(t => t != 0x00).ToArray();
            return Encoding.ASCII.GetString(response);
        }

        public string ReadCalibrationID()
        {
            _manager.ExecuteCommand(CommandType.ReadVehicle.CalibrationID);
            _manager.EnsurePositiveResponse();
            var response = _manager.Response;
            // At most 16 bytes are kept, with no length check, so a short response yields a
            // shorter ID; NUL characters at either end are trimmed.
            response = response.Skip(1).Take(16).ToArray();
            return Encoding.ASCII.GetString(response).Trim('\0');
        }
    }
}
