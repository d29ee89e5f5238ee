/*
 * Sends a start-user-firmware command carrying StartParameter and throws if the device answers
 * with a NACK.
 */
using ZenraTo.Commands;
using ZenraTo.Responses;

namespace ZenraTo.Operations
{
    public class StartUserFw : Operation
    {
        /// <summary>
        /// The one-argument constructor leaves this null, and it is passed on to the command as it
        /// is.
        /// </summary>
        public byte[] StartParameter { get; set; }

        public StartUserFw(PacketStream stream)
            : base(stream)
        {
        }

        public StartUserFw(PacketStream stream, byte[] startParameter)
            : base(stream)
        {
            StartParameter = startParameter;
        }

        protected override void RunOperation()
        {
            var response = commandTransceiver.SendCommandAndReceiveResponse(new StartUserFwCommand(StartParameter));
            if (response.IsNack)
            {
                throw new OperationErrorException("Operation not supported");
            }
        }
    }
}
