using System;
using System.Linq;
using MidaRo.Infrastructure;
using MidaRo.OBDServices.Managers;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.OBDServices.Services
{
    /// <summary>
    /// The diagnostic services the firmware tasks send (ISO 14229 style): session control, ECU
    /// reset, security access, reading memory by address, erasing memory, downloads, and clearing
    /// the DTCs (OBD service 04). Each request gives the positive reply or throws
    /// OBDNegativeResponseException (negative reply) or OBDServiceException (a reply to another
    /// request); "response pending" replies are waited out.
    /// </summary>
    internal sealed class DiagnosticSession
    {
        public const byte DefaultSession = 0x01;
        public const byte ProgrammingSession = 0x02;
        public const byte ExtendedSession = 0x03;

        private const byte NegativeResponse = 0x7F;
        private const byte PositiveResponseOffset = 0x40;
        private const int Timeout = 2000;
        private const int PendingTimeout = 5000;

        /// <summary>
        /// Address and length format: 4-byte address with a 2-byte size (reading) or a 4-byte size
        /// (erasing, downloading).
        /// </summary>
        private const byte ReadAddressFormat = 0x24;
        private const byte AddressFormat = 0x44;

        private readonly IVehicleInterface vehicleInterface;

        public DiagnosticSession(IVehicleInterface vehicleInterface)
        {
            this.vehicleInterface = vehicleInterface ?? throw new ArgumentNullException(nameof(vehicleInterface));
        }

        public byte[] Request(params byte[] request)
        {
            bool busyResponses = (vehicleInterface.GetCapabilities() & VehicleInterfaceCapabilities.CanHandleBusyResponses) != 0;
            byte[] reply = vehicleInterface.PerformRequest(request, Timeout, Timeout, null, busyResponses).Data;
            while (IsNegative(reply, request[0]) && reply[2] == (byte)OBDNegativeResponseType.RequestCorrectlyReceivedResponsePending)
                reply = vehicleInterface.ReadData(PendingTimeout).Data;
            if (IsNegative(reply, request[0]))
                throw new OBDNegativeResponseException(request[0], reply[2]);
            if (reply.Length == 0 || reply[0] != request[0] + PositiveResponseOffset)
                throw new OBDServiceException("Unexpected response " + BitConverter.ToString(reply) + " to service " + request[0].ToString("X2") + ".", request[0]);
            return reply;
        }

        private static bool IsNegative(byte[] reply, byte service)
        {
            return reply.Length >= 3 && reply[0] == NegativeResponse && reply[1] == service;
        }

        public void StartSession(byte session)
        {
            Request(0x10, session);
        }

        public void ResetECU()
        {
            Request(0x11, 0x01);
        }

        /// <summary>
        /// Asks for a seed at the level and answers with the key the secret (hex) gives. A seed of
        /// zeros means the level is unlocked already.
        /// </summary>
        public void Unlock(SecurityLevel level, string securityKey)
        {
            Service27Subfunction requestSeed = level == SecurityLevel.Level1 ? Service27Subfunction.RequestSeed : Service27Subfunction.RequestSeedLevel2;
            Service27Subfunction sendKey = level == SecurityLevel.Level1 ? Service27Subfunction.SendKey : Service27Subfunction.SendKeyLevel2;
            byte[] seed = Request(0x27, (byte)requestSeed).Skip(2).ToArray();
            if (seed.All(b => b == 0))
                return;
            Request(new byte[] { 0x27, (byte)sendKey }.Concat(ComputeKey(seed, securityKey.ToByteArrayHex())).ToArray());
        }

        /// <summary>
        /// Per seed byte: seed XOR the secret's byte (the secret repeating), rotated left by one bit,
        /// plus the byte's index.
        /// </summary>
        private static byte[] ComputeKey(byte[] seed, byte[] secret)
        {
            var key = new byte[seed.Length];
            for (int i = 0; i < seed.Length; i++)
            {
                int x = seed[i] ^ secret[i % secret.Length];
                key[i] = (byte)(((x << 1) | (x >> 7)) + i);
            }
            return key;
        }

        /// <summary>
        /// Throws FormatException when the ECU gives another number of bytes than asked for.
        /// </summary>
        public byte[] ReadMemory(uint address, int size)
        {
            byte[] reply = Request(new byte[] { 0x23, ReadAddressFormat }.Concat(address.ToByteArray()).Concat(new[] { (byte)(size >> 8), (byte)size }).ToArray());
            if (reply.Length - 1 != size)
                throw new FormatException("The ECU gave " + (reply.Length - 1) + " bytes at " + address.ToString("X8") + " for " + size + " asked.");
            return reply.SubArray(1, size);
        }

        /// <summary>
        /// Routine FF00: erases the region.
        /// </summary>
        public void EraseMemory(ROMRegion region)
        {
            Request(new byte[] { 0x31, 0x01, 0xFF, 0x00, AddressFormat }.Concat(region.Offset.ToByteArray()).Concat(region.Size.ToByteArray()).ToArray());
        }

        /// <summary>
        /// Announces a download of the region; gives the longest TransferData request the ECU takes.
        /// </summary>
        public int RequestDownload(ROMRegion region)
        {
            byte[] reply = Request(new byte[] { 0x34, region.DataFormatIdentifier, AddressFormat }.Concat(region.Offset.ToByteArray()).Concat(region.Size.ToByteArray()).ToArray());
            int lengthBytes = reply.Length > 1 ? reply[1] >> 4 : 0;
            if (lengthBytes == 0 || reply.Length < 2 + lengthBytes)
                throw new OBDServiceException("Unexpected response " + BitConverter.ToString(reply) + " to service 34.", 0x34);
            return reply.Skip(2).Take(lengthBytes).Aggregate(0, (n, b) => (n << 8) | b);
        }

        public void TransferData(byte blockSequenceCounter, byte[] data)
        {
            byte[] reply = Request(new byte[] { 0x36, blockSequenceCounter }.Concat(data).ToArray());
            if (reply.Length < 2 || reply[1] != blockSequenceCounter)
                throw new OBDServiceException("Block " + blockSequenceCounter + " was not acknowledged.", 0x36);
        }

        public void RequestTransferExit()
        {
            Request(0x37);
        }

        /// <summary>
        /// OBD service 04: clears the stored DTCs and the freeze frame data.
        /// </summary>
        public void ClearDiagnosticInformation()
        {
            Request(0x04);
        }
    }
}
