/*
 * Wraps a 20-byte osc-info reply in an OscInfo built from the whole data array.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
	internal class GetOscInfoResponse : DeviceResponse
	{
		public GetOscInfoResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_OSC_INFO)
			{
				throw new ArgumentException("Not a response to get osc info.");
			}

			// The check does not depend on IsAck, so a NACK with its single byte is marked
			// invalid.
			if (_data.Length != 20)
			{
				_isValid = false;
			}
		}

		public OscInfo GetOscInfo()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			return new OscInfo(_data);
		}
	}
}
