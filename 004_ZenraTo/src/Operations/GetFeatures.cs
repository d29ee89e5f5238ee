/*
 * Reads the device's feature flags into Features, one bool per data byte, and throws if the reply
 * is not a valid ACK.
 */
using Cyreza.CyrezaLib;
using ZenraTo.Commands;
using ZenraTo.Responses;

namespace ZenraTo.Operations
{
    public class GetFeatures : Operation
    {
        public bool[] Features { get; private set; }

        public GetFeatures(PacketStream stream)
            : base(stream)
        {
        }

        protected override void RunOperation()
        {
            // The cast happens before the status checks, so a reply of another type fails with
            // InvalidCastException.
            var response = (GetFeaturesResponse)commandTransceiver.SendCommandAndReceiveResponse(new GetFeaturesCommand());

            if (response.IsNack || response.IsInvalid)
            {
                throw new OperationErrorException("Get features failed");
            }

            Features = response.GetFeatures();
        }
    }
}
