/*
 * Reads the maximum chunk size that the device reports in a two-byte ACK to start upload.
 */
using System;
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    internal class StartUploadResponse : DeviceResponse
    {
        public StartUploadResponse(DeviceResponse response)
            : base(response)
        {
            if (_command != CommandIDs.BASE_CYREZA_BL_START_UPLOAD)
            {
                throw new ArgumentException("Not a response to start upload.");
            }

            // A NACK is not length-checked and keeps its error byte.
            if (IsAck && _data.Length != 2)
            {
                _isValid = false;
            }
        }

        public ushort GetMaxChunkSize()
        {            
            if (IsNack)
            {
                throw new InvalidOperationException("Response in not an ACK.");
            }

            if (IsInvalid)
            {
                throw new InvalidOperationException("Response is not valid.");
            }            

            // Big-endian, so 01 00 gives 256; the constructor's length check ensures that both
            // bytes exist.
            return (ushort)((_data[0] << 8) | _data[1]);
        }
    }
}
