/*
 * Validates a send-chunk reply whose ACK carries either nothing or a two-byte chunk number.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class SendChunkResponse : DeviceResponse
    {
        public SendChunkResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != CommandIDs.BASE_CYREZA_BL_SEND_CHUNK)
            {
                throw new ArgumentException("Not a response to SendChunk.");
            }

            // An ACK of length 1, or of 3 or more, is invalid.
            if (IsAck && _data.Length != 0 && _data.Length != 2)
            {
                _isValid = false;
            }
        }

        /// <summary>
        /// Returns null for an empty ACK; otherwise the number is big-endian, so 00 05 gives chunk
        /// 5.
        /// </summary>
        public ushort? GetChunkNumber()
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
                return null;
            }
            else
            {
                return (ushort)((_data[0] << 8) | _data[1]);
            }
        }
    }
}
