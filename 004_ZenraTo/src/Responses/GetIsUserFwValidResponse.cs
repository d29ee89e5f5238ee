/*
 * Reports whether the device considers user firmware valid, from a one-byte reply in which any
 * nonzero byte means true.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class GetIsUserFwValidResponse : DeviceResponse
    {
        public GetIsUserFwValidResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_IS_USER_FW_VALID)
            {
                throw new ArgumentException("Not a response to is user firmware valid.");
            }

            // The check is not limited to ACKs, but a NACK also carries exactly one byte, so it
            // passes and stays valid.
            if (_data.Length != 1)
            {
                _isValid = false;
            }
        }

        public bool GetIsUserFwValid()
        {
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }

            // Index 0 exists because validity requires exactly one byte.
            return _data[0] != 0;
        }
    }
}
