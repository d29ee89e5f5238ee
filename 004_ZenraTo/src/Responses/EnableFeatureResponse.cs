/*
 * Validates a reply to the enable-feature command, whose ACK must carry exactly one byte, and
 * exposes that byte.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class EnableFeatureResponse : DeviceResponse
    {
        public EnableFeatureResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_ENABLE_FEATURE)
            {
                throw new ArgumentException("Not a response to enable feature.");
            }

            if (IsAck && _data.Length != 1)
            {
                _isValid = false;
            }
        }

        /// <summary>
        /// Throws for a NACK or an invalid reply; the constructor's length check guarantees that
        /// index 0 exists for a valid ACK.
        /// </summary>
        public byte GetEnabledFeature()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            return _data[0];
        }
    }
}
