/*
 * Sends an enable-feature command built from Key and records which feature the device reports as
 * enabled.
 */
using System;
using ZenraTo.Commands;
using ZenraTo;
using ZenraTo.Responses;
using Cyreza.CyrezaLib;

namespace ZenraTo.Operations
{
    public class EnableFeature : Operation
    {		
        public Int128 Key { get; set; }
        public int? EnabledFeature { get; private set; }

        public EnableFeature(PacketStream stream)
            : base(stream)
        {
        }

        public EnableFeature(PacketStream stream, Int128 key)
            : base(stream)
        {
            Key = key;
        }

        protected override void RunOperation()
        {
            if (Key == null || !Key.IsValid)
            {
                throw new InvalidOperationException("Key is not valid.");
            }

            var response = commandTransceiver.SendCommandAndReceiveResponse(new EnableFeatureCommand(Key));
            if (response.IsNack || response.IsInvalid)
            {
                throw new OperationErrorException("Enable feature failed", response.GetErrorCode());
            }

			// The cast relies on the transceiver returning an EnableFeatureResponse for this
			// command; it is reached only for a valid ACK.
			byte enabledFeature = ((EnableFeatureResponse)response).GetEnabledFeature();
			// A reported 0xFF becomes null and any other byte its own value; for example, 3 gives
			// EnabledFeature 3.
			EnabledFeature = enabledFeature == 0xFF ? null : (int?)enabledFeature;
        }
    }
}
