using System;
using ZenraTo.Commands;
using ZenraTo.Firmware;
using ZenraTo.Responses;

namespace ZenraTo.Operations
{
    /// <summary>
    /// Uploads one firmware image: StartUpload with the image size and encryption mode, then the
    /// image in numbered chunks from 0. A chunk holds at most the smaller of the chunk size asked
    /// for (none when not positive) and the maximum the device answers to StartUpload. A NACK
    /// ends the upload with an OperationErrorException carrying the device's error code, an abort
    /// with an OperationCanceledException.
    /// </summary>
    public class UploadFirmware : Operation
    {
        private FirmwareStream firmwareStream;
        private int chunkSize;

        public UploadFirmware(PacketStream stream, FirmwareStream firmwareStream, int chunkSize)
            : base(stream)
        {
            if (firmwareStream == null)
            {
                throw new ArgumentNullException("firmwareStream");
            }
            this.firmwareStream = firmwareStream;
            this.chunkSize = chunkSize;
        }

        protected override void RunOperation()
        {
            firmwareStream.Position = 0;
            int length = (int)firmwareStream.Length;

            var start = commandTransceiver.SendCommandAndReceiveResponse(new StartUploadCommand(length, firmwareStream.EncryptionMode));
            if (!start.IsAck)
            {
                throw new OperationErrorException("Start upload failed", start.GetErrorCode());
            }
            int size = ((StartUploadResponse)start).GetMaxChunkSize();
            if (chunkSize > 0 && chunkSize < size)
            {
                size = chunkSize;
            }

            int sent = 0;
            int chunkNumber = 0;
            while (sent < length)
            {
                // An abort takes effect between chunks.
                if (_aborting)
                {
                    throw new OperationCanceledException("Upload canceled");
                }
                byte[] data = firmwareStream.ReadBytes(Math.Min(size, length - sent));
                if (data.Length == 0)
                {
                    throw new OperationErrorException("Firmware image ended early");
                }

                var response = commandTransceiver.SendCommandAndReceiveResponse(new SendChunkCommand(chunkNumber, data));
                if (!response.IsAck)
                {
                    throw new OperationErrorException("Upload failed at chunk " + chunkNumber, response.GetErrorCode());
                }
                sent += data.Length;
                chunkNumber++;
                OnProgressUpdate((int)((long)sent * 100 / length));
            }
        }
    }
}
