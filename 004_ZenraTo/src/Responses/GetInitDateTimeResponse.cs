/*
 * Reads the device's initialization date from an ACK in either of two layouts, 4 bytes or 6 bytes.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetInitDateTimeResponse : DeviceResponse
	{
        public GetInitDateTimeResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_INIT_DATE)
			{
				throw new ArgumentException("Not a response to get init date.");
			}

			if(IsAck && _data.Length != 4 && _data.Length != 6)
			{
				_isValid = false;
			}
		}

		public DeviceDateTime GetInitDateTime()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			if (_data.Length == 4)
			{
				// Four bytes form a big-endian integer, so 00 00 01 00 gives 256; six bytes are
				// passed to DeviceDateTime unchanged.
				return new DeviceDateTime((_data[0] << 24) | (_data[1] << 16) | (_data[2] << 8) | _data[3]);
			}
			else
			{
				return new DeviceDateTime(_data);
			}
		}
	}
}
