using System;
using System.Linq;
using MidaRo.OBDServices.Services;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.OBDServices.Managers
{
    public enum ServiceType
    {
        OBD2,
        EmissionsDataLogger,
    }

    public static class CommandType
    {
        /// <summary>
        /// Service 09 (request vehicle information) info types.
        /// </summary>
        public enum ReadVehicle : byte
        {
            VINNumber = 0x02,
            CalibrationID = 0x04,
        }
    }

    /// <summary>
    /// Sends one diagnostic request at a time; Response holds the reply's data after the service
    /// and parameter echo.
    /// </summary>
    public interface IOBDManager
    {
        byte[] Response { get; }

        void ExecuteCommand(CommandType.ReadVehicle command);

        /// <summary>
        /// Throws OBDNegativeResponseException for a negative reply, OBDServiceException for a
        /// reply to another request.
        /// </summary>
        void EnsurePositiveResponse();
    }

    public interface IOBD2Manager : IOBDManager
    {
        /// <summary>
        /// Service 01: current value of an emission-related parameter.
        /// </summary>
        void SendPIDRequest(byte pid);
    }

    [Serializable]
    public class OBDManagerException : Exception
    {
        public OBDManagerException(string message) : base(message)
        {
        }
    }

    public static class OBDManagerFactory
    {
        public static IOBDManager CreateOBDManager(ServiceType serviceType, IVehicleInterface vehicleInterface, CommunicationsMode mode)
        {
            if (mode != CommunicationsMode.ISO15031)
                throw new OBDManagerException("Communications mode " + mode + " is not supported for " + serviceType + ".");
            return new OBD2Manager(vehicleInterface);
        }
    }

    /// <summary>
    /// OBD-II services (ISO 15031-5) over a vehicle interface.
    /// </summary>
    internal sealed class OBD2Manager : IOBD2Manager
    {
        private const byte NegativeResponse = 0x7F;
        private const byte PositiveResponseOffset = 0x40;
        private const byte ResponsePending = (byte)OBDNegativeResponseType.RequestCorrectlyReceivedResponsePending;
        private const int Timeout = 2000;

        private readonly IVehicleInterface vehicleInterface;
        private byte[] request;
        private byte[] reply;

        public OBD2Manager(IVehicleInterface vehicleInterface)
        {
            this.vehicleInterface = vehicleInterface ?? throw new ArgumentNullException(nameof(vehicleInterface));
        }

        public byte[] Response
        {
            get { return reply.Skip(request.Length).ToArray(); }
        }

        public void ExecuteCommand(CommandType.ReadVehicle command)
        {
            Send(0x09, (byte)command);
        }

        public void SendPIDRequest(byte pid)
        {
            Send(0x01, pid);
        }

        /// <summary>
        /// Sends service and parameter and keeps the reply. A "response pending" reply means the
        /// car is still working: the next reply is read, unless the adapter absorbs those itself
        /// (CanHandleBusyResponses).
        /// </summary>
        private void Send(byte service, byte parameter)
        {
            request = new[] { service, parameter };
            bool busyResponses = (vehicleInterface.GetCapabilities() & VehicleInterfaceCapabilities.CanHandleBusyResponses) != 0;
            reply = vehicleInterface.PerformRequest(request, Timeout, Timeout, null, busyResponses).Data;
            while (IsNegative(reply) && reply[2] == ResponsePending)
                reply = vehicleInterface.ReadData(Timeout).Data;
        }

        private bool IsNegative(byte[] data)
        {
            return data.Length >= 3 && data[0] == NegativeResponse && data[1] == request[0];
        }

        public void EnsurePositiveResponse()
        {
            if (IsNegative(reply))
                throw new OBDNegativeResponseException(request[0], reply[2]);
            if (reply.Length < request.Length || reply[0] != request[0] + PositiveResponseOffset || reply[1] != request[1])
                throw new OBDServiceException("Unexpected response " + BitConverter.ToString(reply) + " to " + BitConverter.ToString(request) + ".", request[0]);
        }
    }
}
