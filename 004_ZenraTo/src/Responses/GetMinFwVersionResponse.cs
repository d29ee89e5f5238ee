/*
 * Reads the minimum firmware version from a reply that carries either no data or four bytes.
 */
using System;
using ZenraTo.Commands;
using Cyreza.CyrezaLib;

namespace ZenraTo.Responses
{
    internal class GetMinFwVersionResponse : DeviceResponse
    {
        public GetMinFwVersionResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_MIN_FW_VER)
            {
                throw new ArgumentException("Not a response to get minimum firmware version.");
            }

            // An empty ACK is valid, and GetMinFwVer turns it into a default Version24.
            if(IsAck && Data.Length != 0 && Data.Length != 4)
            {
                _isValid = false;
            }
        }

        public Version24 GetMinFwVer()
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
                return new Version24();
            }

            // Only the first three of the four bytes are read; they become the three Version24
            // parts in order.
            return new Version24(_data[0], _data[1], _data[2]);
        }
    }
}
