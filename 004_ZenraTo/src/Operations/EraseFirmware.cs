/*
 * Asks the device to erase user firmware and throws if it refuses; only a NACK counts as a
 * refusal, so an invalid reply returns normally.
 */
using ZenraTo.Commands;

namespace ZenraTo.Operations
{
    public class EraseFirmware : Operation
    {
        public EraseFirmware(PacketStream stream)
            : base(stream)
        {
        }

        protected override void RunOperation()
        {
            if (commandTransceiver.SendCommandAndReceiveResponse(new EraseUserFirmwareCommand()).IsNack)
            {
                throw new OperationErrorException("Erase firmware failed");
            }
        }
    }
}
