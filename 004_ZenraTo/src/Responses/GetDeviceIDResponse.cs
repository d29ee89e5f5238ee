/*
 * Reads a 16-bit device ID from a two-byte reply.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetDeviceIDResponse : DeviceResponse
	{
		public GetDeviceIDResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_DEVICE_ID)
			{
				throw new ArgumentException("Not a response to get device ID.");
			}

			// This also applies to NACKs, whose single byte makes them invalid.
			if (_data.Length != 2)
			{
				_isValid = false;
			}
		}

		public UInt16 GetDeviceID()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			// Big-endian: bytes 12 34 give 0x1234.
			return (UInt16)(_data[0] << 8 | _data[1]);
		}
	}
}
