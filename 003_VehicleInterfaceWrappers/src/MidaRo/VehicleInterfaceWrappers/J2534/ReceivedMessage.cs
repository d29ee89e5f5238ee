/*
 * Holds one driver message and turns it into the generic VehicleResponse. It also defines an event
 * argument that carries such a response, which is null until SetResponse is called.
 */
using System;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    /// <summary>
    /// One message read from the driver: its CAN id, payload and the driver's timestamp in
    /// microseconds.
    /// </summary>
    public class ReceivedMessage
    {
        private readonly uint id;
        private readonly byte[] data;
        private readonly uint timestamp;

        public ReceivedMessage(uint id, byte[] data, uint timestamp)
        {
            this.id = id;
            this.data = data;
            this.timestamp = timestamp;
        }

        public VehicleResponse ToGenericResponse()
        {
            // Multiplying microseconds by 10 gives 100-ns ticks, so 1500 µs becomes 15000 ticks,
            // or 1.5 ms. The product is a long, so it cannot overflow even at the uint maximum of
            // about 71.6 minutes.
            return new VehicleResponse(id, data, TimeSpan.FromTicks(timestamp * 10L));
        }
    }

    public class MonitoringEventArgs : EventArgs
    {
        private VehicleResponse response;

        public VehicleResponse GetResponse()
        {
            return response;
        }

        public void SetResponse(VehicleResponse value)
        {
            response = value;
        }
    }
}
