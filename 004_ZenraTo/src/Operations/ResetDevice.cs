using ZenraTo.Commands;

namespace ZenraTo.Operations
{
    /// <summary>
    /// Resets the device so that it leaves the bootloader and starts its user firmware.
    /// </summary>
    public class ResetDevice : Operation
    {
        public ResetDevice(PacketStream stream)
            : base(stream)
        {
        }

        protected override void RunOperation()
        {
            var response = commandTransceiver.SendCommandAndReceiveResponse(new ResetCommand(DeviceResetMode.StartUserFw));
            if (response.IsNack)
            {
                throw new OperationErrorException("Reset failed", response.GetErrorCode());
            }
        }
    }
}
