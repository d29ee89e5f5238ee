/*
 * Reports whether the device is initialized, from a one-byte ACK in which any nonzero byte means
 * true.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class IsDeviceInitializedResponse : DeviceResponse
    {
        public IsDeviceInitializedResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_ID_INITIALIZED)
            {
                throw new ArgumentException("Not a response to is device initialized.");
            }

            // Only ACKs are checked; a NACK already carries exactly one byte.
            if (IsAck && _data.Length != 1)
            {
                _isValid = false;
            }
        }

        public bool GetIsDeviceInitialized()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            // Index 0 exists because a valid ACK holds exactly one byte, and a NACK is rejected
            // above.
            return _data[0] != 0;
        }
    }
}
