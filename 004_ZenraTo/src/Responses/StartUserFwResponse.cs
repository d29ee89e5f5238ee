/*
 * Validates a start-user-firmware reply, which must carry no data at all. Because this also holds
 * for NACKs, a NACK with its error byte becomes invalid.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class StartUserFwResponse : DeviceResponse
    {
        public StartUserFwResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != CommandIDs.BASE_CYREZA_BL_USER_START)
            {
                throw new ArgumentException("Not a response to start user firmware.");
            }

            if (_data.Length != 0)
            {
                _isValid = false;
            }
        }
    }
}
