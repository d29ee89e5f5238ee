/*
 * Decodes a fixed 32-byte device name using code page 1252.
 */
using System;
using System.Text;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
	internal class GetDeviceNameResponse : DeviceResponse
	{
		public GetDeviceNameResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_DEVICE_NAME)
			{
				throw new ArgumentException("Not a response to get device name.");
			}

			if(IsAck && _data.Length != 32)
			{
				_isValid = false;
			}
		}

		public string GetDeviceName()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}
            
			// Trailing NUL and 0xFF padding is stripped, so a 5-character name followed by 27
			// padding bytes returns just those 5 characters.
			return Encoding.GetEncoding(1252).GetString(_data).TrimEnd('\0', '\xFF');
		}
	}
}
