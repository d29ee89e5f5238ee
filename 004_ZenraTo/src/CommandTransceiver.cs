/*
 * Sends device commands over a PacketStream and reads back the responses, turning stream IO,
 * access and write-timeout failures into StreamException. SendCommandAndReceiveResponse drives the
 * exchange through SendCommand, ReceiveResponse and ValidateResponse. It raises the read timeout
 * for the command, sends it, skips acks for other commands, and resends on a timeout or CRC nack
 * up to MaxRetries more times. It restores the read timeout afterwards. DeviceResponseFactory
 * turns the unframed payload bytes into DeviceResponse objects.
 */
using System;
using System.IO;
using System.Linq;

using NLog;

using ZenraTo.Commands;
using ZenraTo.Responses;

namespace ZenraTo {
    /// <summary>
    /// This serial communication class, is aware of the bootloader packet structure.
    /// Only responsibility is to send and recieve packets
    /// sequence and data integrity is upto the
    /// callers of this class
    /// </summary>
    public class CommandTransceiver {
        private Logger logger = LogManager.GetCurrentClassLogger();

        PacketStream stream;

        /// <summary>
        /// Number of resends allowed after the first send; the default of 4 allows up to 5 sends in
        /// total.
        /// </summary>
        public int MaxRetries { get; set; }

        DeviceResponseFactory _responseFactory = new DeviceResponseFactory();

        public CommandTransceiver(PacketStream packetStream) {
            MaxRetries = 4;
            this.stream = packetStream;
        }

        /// <summary>
        /// Sends the provided command to the device
        /// </summary>
        /// <param name="command">Command to send</param>
        /// <returns></returns>
        public void SendCommand(DeviceCommand command) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            logger.Trace("Tx: {0}", command);

            // Pushes out any buffered output before this packet is written.
            stream.Stream.Flush();
            try {
                // PacketStream adds the CRC, stuffing and framing; IO, access and timeout failures
                // all reach callers as StreamException, with the original as the inner exception.
                stream.SendPacket(command.ToByteArray());
            } catch (IOException e) {
                logger.Debug("IO Exception", e);
                throw new StreamException("Stream Error", e);
            }
            catch (UnauthorizedAccessException e) {
                logger.Debug("Unauthorized Access Exception", e);
                throw new StreamException("Stream Error", e);
            }
            catch (TimeoutException e) {
                logger.Debug("Send Exception", e);
                throw new StreamException("Stream Error", e);
            }
        }

        /// <summary>
        /// Get a response from the device
        /// </summary>
        /// <returns>The response device responds</returns>
        public DeviceResponse ReceiveResponse() {
            try {
                // Returns the payload with stuffing and CRC removed; a CRC mismatch surfaces as
                // OperationErrorException, which is not caught here.
                byte[] incomingPacket = stream.GetPacket();
                var returnResponse = _responseFactory.PacketToResponse(incomingPacket);
                logger.Trace("Rx: {0} [{1}]", PacketStream.PacketToString(incomingPacket), returnResponse);
                return returnResponse;
            } catch (TimeoutException e) {
                logger.Trace("Read Timeout", e);
                // Timeouts are rethrown unwrapped so SendCommandAndReceiveResponse can tell them
                // apart and resend.
                throw;
            } catch (IOException e) {
                logger.Debug("IO Exception", e);
                throw new StreamException("Stream Error", e);
            }
            catch (UnauthorizedAccessException e) {
                logger.Debug("Unauthorized Access Exception", e);
                throw new StreamException("Stream Error", e);
            }
        }

        public DeviceResponse SendCommandAndReceiveResponse(DeviceCommand command) {
            // The read timeout is raised by the command's processing time and restored in the
            // finally block even when an exception escapes; e.g. 300 ms plus 200 ms gives 500 ms
            // per read.
            var originalReadTimeout = stream.Stream.ReadTimeout;
            stream.Stream.ReadTimeout += command.ProcessingTime;

            try {
                DeviceResponse receivedResponse = null;
                bool timedOut;
                int tries = 0;
                do {
                    timedOut = false;
                    if (tries > 0) {
                        logger.Debug("Resending Bootloader Message");
                    }
                    tries++;
                    SendCommand(command);

                    try {
                        receivedResponse = ReceiveResponse();
                        // Acks for a different command are discarded, so a leftover reply to an
                        // earlier command is not taken for this one.
                        while(receivedResponse != null && receivedResponse.IsAck && receivedResponse.Command != command.Command) {
                            receivedResponse = ReceiveResponse();
                        }
                    } catch (TimeoutException) {
                        timedOut = true;
                        // Earlier timeouts lead to a resend; with MaxRetries 4, the timeout on the
                        // fifth send is rethrown.
                        if(tries > MaxRetries) {
                            throw;
                        }
                    }

                    // ValidateResponse returns false only for a CRC nack, which leads to a resend;
                    // other bad responses throw out of the loop.
                    if (!timedOut && ValidateResponse(receivedResponse, command.Command)) {
                        break;
                    }
                } while (tries < MaxRetries + 1);
                
                // After the last try, validating again turns a final CRC nack into a
                // StreamException.
                if(timedOut || !ValidateResponse(receivedResponse, command.Command)) {
                    throw new StreamException("Too many response errors",
                                               new InvalidResponseReceivedException(receivedResponse.ToString()));
                }

                return receivedResponse;
            } finally {
                stream.Stream.ReadTimeout = originalReadTimeout;
            }
        }

        /// <summary>
        /// A nack with an error code not listed below falls through to the command check and counts
        /// as valid.
        /// </summary>
        private bool ValidateResponse(DeviceResponse response, byte expectedCommand) {
            if (response == null) {
                throw new InvalidResponseReceivedException("Response Invalid : NULL");
            }
            else if (!response.IsValid) {
                throw new InvalidResponseReceivedException(string.Format("Response Invalid: {0}", response));
            }
            else if (response.IsNack) {
                switch (response.GetErrorCode()) {
                    case ErrorCode.Crc:
                        logger.Trace("CRC check failed. Resending.");
                        return false;
                    case ErrorCode.PacketTooLong:
                        logger.Trace("Device communication error. Packet sent to device was too long. Command: {0}.", response.Command);
                        throw new InvalidResponseReceivedException(response.ToString());
                    case ErrorCode.UnknownCommand:
                        logger.Trace("Device communication error. Device did not recognize command " + response.Command + ".");
                        throw new InvalidResponseReceivedException(response.ToString());
                    case ErrorCode.CommandFormat:
                        logger.Trace("Device communication error. Device did not recognize " + response.Command + " command format.");
                        throw new InvalidResponseReceivedException(response.ToString());
                    default:
                        break;
                }
            }

            if (response.Command != expectedCommand) {
                throw new InvalidResponseReceivedException(
                        string.Format("Invalid response command: {0} expected {1} received.",
                                       expectedCommand.ToString(),
                                       response.Command.ToString())
                    );
            }

            return true;
        }

        internal void Flush() {
            stream.Flush();
        }


    }
}
