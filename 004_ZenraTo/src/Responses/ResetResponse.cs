/*
 * Validates a reply to the reset command: any other command throws ArgumentException, and an ACK
 * that carries data is marked invalid.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class ResetResponse : DeviceResponse
    {
        public ResetResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != CommandIDs.BASE_ZENRATO_RESET)
            {
                throw new ArgumentException("Not a response to reset.");
            }

            if (IsAck && _data.Length > 0)
            {
                _isValid = false;
            }
        }
    }
}
