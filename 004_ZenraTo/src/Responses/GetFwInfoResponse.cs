/*
 * Parses a firmware-info reply: three version bytes, then a date in bytes 4 to 6 with the year
 * stored as an offset from 2000, then a length-prefixed ASCII designator followed by a
 * length-prefixed description.
 */
using System;
using System.Text;
using ZenraTo.Commands;
using Cyreza.CyrezaLib;

namespace ZenraTo.Responses
{
	internal class GetFwInfoResponse : DeviceResponse
	{
		public GetFwInfoResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_FW_INFO)
			{
				throw new ArgumentException("Not a response to get firmware info.");
			}

			// An empty ACK is allowed and yields null info. Otherwise 9 bytes is the least that
			// holds the header and both length bytes.
			if (IsAck && Data.Length != 0 && (Data.Length < 9 || Data.Length > 89))
			{
				_isValid = false;
			}
		}

		public FwInfo GetFwInfo()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			if (_data.Length == 0)
			{
				return null;
			}

			FwInfo info = new FwInfo();
			info.Version = new Version24(_data[0], _data[1], _data[2]);

			info.ReleaseDate = new DateTime(_data[4] + 2000, _data[5], _data[6]);

			int index = 7;
			byte length = _data[index];
			info.Designator = Encoding.ASCII.GetString(_data, index + 1, length);

			// With a 3-byte designator, the description length sits at index 7 + 1 + 3 = 11.
			index += 1 + length;
			length = _data[index];
			info.Description = string.Empty;
			if (length > 0)
			{
				info.Description = Encoding.ASCII.GetString(_data, index + 1, length);
			}

			return info;
		}
	}
}
