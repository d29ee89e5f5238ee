/*
 * Decodes an 8-byte serial number as ASCII.
 */
using System;
using System.Text;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetSerialNumberResponse : DeviceResponse
    {
        public GetSerialNumberResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_SERIAL_NUMBER)
            {
                throw new ArgumentException("Not a response to get serial number.");
            }

            // This also applies to NACKs: their one byte fails the check, so a NACK reply reads as
            // invalid rather than as a NACK.
            if (_data.Length != 8)
            {
                _isValid = false;
            }
        }

        public string GetSerialNumber()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            // Trailing NULs are removed; for example, 41 42 31 32 00 00 00 00 gives "AB12".
            return Encoding.ASCII.GetString(_data).TrimEnd('\0');
        }
    }
}
