/*
 * Decodes the extended device name as ASCII from an ACK of up to 64 bytes.
 */
using System;
using System.Text;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetDeviceNameExResponse : DeviceResponse
    {
        public GetDeviceNameExResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_DEVICE_NAME_EX)
            {
                throw new ArgumentException("Not a response to get device name extended.");
            }

            // Any length up to 64 is accepted, including zero, which yields an empty string.
            if (IsAck && _data.Length > 64)
            {
                _isValid = false;
            }
        }

        public string GetDeviceNameEx()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            // No padding is trimmed, so trailing NUL bytes stay in the string, and bytes above 127
            // decode as '?'.
            return Encoding.ASCII.GetString(_data);
        }
    }
}
