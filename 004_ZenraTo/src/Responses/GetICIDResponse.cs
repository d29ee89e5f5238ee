/*
 * Reads a 16-bit IC ID from a two-byte ACK, most significant byte first; for example, 01 02 gives
 * 258.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetICIDResponse : DeviceResponse
	{        
		public GetICIDResponse(DeviceResponse response)
			: base(response)
		{
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_GET_IC_ID)
			{
				throw new ArgumentException("Not a response to get IC ID.");
			}

			// NACKs skip this check and keep their one-byte error code.
			if(IsAck && _data.Length != 2)
			{
				_isValid = false;
			}
		}

		public UInt16 GetICID()
		{
			if (IsNack)
			{
				throw new InvalidOperationException("Response in not an ACK.");
			}

			if (IsInvalid)
			{
				throw new InvalidOperationException("Response is not valid.");
			}
			
			return (UInt16)(_data[0] << 8 | _data[1]);
		}
	}
}
