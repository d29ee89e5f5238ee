/*
 * Reads a two-byte hardware revision into a Version16.
 */
using System;
using ZenraTo.Commands;
using Cyreza.CyrezaLib;

namespace ZenraTo.Responses
{
	internal class GetHWRevisionResponse : DeviceResponse
	{
		public GetHWRevisionResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_HW_REV)
			{
				throw new ArgumentException("Not a response to get device HW revision.");
			}

			// Only ACKs are length-checked, so a NACK keeps its one byte and stays valid.
			if (IsAck && _data.Length != 2)
			{
				_isValid = false;
			}
		}

		public Version16 GetHWRevision()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			// A revision of FF FF is reported as 0.0, so callers never see the all-ones value.
			if (_data[0] == byte.MaxValue && _data[1] == byte.MaxValue)
			{
				return new Version16(0, 0);
			}

			return new Version16(_data[0], _data[1]);
		}
	}
}
