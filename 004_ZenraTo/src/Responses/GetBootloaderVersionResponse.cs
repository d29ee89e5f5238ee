/*
 * Builds a Version16 from the two data bytes of a bootloader-version reply, in the order they
 * arrive.
 */
using System;
using ZenraTo.Commands;
using Cyreza.CyrezaLib;

namespace ZenraTo.Responses
{
	internal class GetBootloaderVersionResponse : DeviceResponse
	{
		public GetBootloaderVersionResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_GET_BL_VERSION)
			{
				throw new ArgumentException("Not a response to get bootloader version command.");
			}

			// Checked without IsAck, so a NACK, which carries one byte, is marked invalid as well.
			if (_data.Length != 2)
			{
				_isValid = false;
			}
		}

		public Version16 GetVersion()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			return new Version16(_data[0], _data[1]);
		}
	}
}
