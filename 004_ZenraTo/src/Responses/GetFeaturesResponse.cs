/*
 * Turns a 16-byte features reply into 16 flags, one per byte.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
	internal class GetFeaturesResponse : DeviceResponse
	{
		public GetFeaturesResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_FEATURES)
			{
				throw new ArgumentException("Not a response to get features.");
			}

			// Only an ACK is length-checked, so a NACK stays valid and is caught by the NACK
			// checks.
			if (IsAck && _data.Length != 16)
			{
				_isValid = false;
			}
		}

		public bool[] GetFeatures()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}

			bool[] status = new bool[_data.Length];
			for (int i = 0; i < _data.Length; ++i)
			{
				// Any nonzero byte counts as set, so 00 01 FF gives false, true, true.
				status[i] = _data[i] == 0 ? false : true;
			}

			return status;
		}
	}
}
