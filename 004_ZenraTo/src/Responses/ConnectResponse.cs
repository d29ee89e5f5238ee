/*
 * Checks a parsed reply to the connect command: it throws ArgumentException for any other command
 * and marks an ACK that carries data as invalid.
 */
using System;

namespace ZenraTo.Responses
{
	internal class ConnectResponse : DeviceResponse
	{
        public ConnectResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != Commands.CommandIDs.BASE_CYREZA_CONNECT)
            {
                throw new ArgumentException("Not a response to connect.");
            }

            if (IsAck && _data.Length > 0)
            {
                _isValid = false;
            }
        }
	}
}
