using MidaRo.Infrastructure;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    public partial class J2534Interface
    {
        /// <summary>
        /// Sets the ISO 15765 flow-control filter on the logical channel (frames from responseCANID
        /// are received, flow control goes out on requestCANID) and puts requestCANID in front of
        /// every message sent, as the API wants the 4-byte CAN id at the start of the data.
        /// </summary>
        private void InitializeCANIDs(uint requestCANID, uint responseCANID)
        {
            var mask = new J2534PassThruMsg(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, J2534TxFlags.ISO15765_FRAME_PAD, J2534ProtocolID.ISO15765);
            var pattern = new J2534PassThruMsg(responseCANID.ToByteArray(), J2534TxFlags.ISO15765_FRAME_PAD, J2534ProtocolID.ISO15765);
            var flowControl = new J2534PassThruMsg(requestCANID.ToByteArray(), J2534TxFlags.ISO15765_FRAME_PAD, J2534ProtocolID.ISO15765);
            this.api.StartMessageFilter(this.logicalChannelID, J2534FilterType.FLOW_CONTROL_FILTER, mask, pattern, flowControl);
            this.requestIdPrefix = requestCANID.ToByteArray();
        }
    }
}
