using System;

namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// One reply from the car: the CAN id it came from, its bytes and when it arrived.
    /// </summary>
    public class VehicleResponse
    {
        public VehicleResponse(uint id, byte[] data, TimeSpan timestamp)
        {
            ID = id;
            Data = data;
            Timestamp = timestamp;
        }

        public uint ID { get; private set; }

        public byte[] Data { get; private set; }

        public TimeSpan Timestamp { get; private set; }
    }
}
