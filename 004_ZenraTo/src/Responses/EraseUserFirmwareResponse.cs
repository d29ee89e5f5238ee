/*
 * Validates a reply to the erase-firmware command: any other command throws ArgumentException, and
 * an ACK that carries data is marked invalid.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class EraseUserFirmwareResponse : DeviceResponse
    {
        public EraseUserFirmwareResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != BaseCommandIDs.BASE_CYREZA_BL_ERASE_FIRMWARE)
            {
                throw new ArgumentException("Not a response to erase user firmware.");
            }

            if (IsAck && _data.Length > 0)
            {
                _isValid = false;
            }
        }
    }
}
