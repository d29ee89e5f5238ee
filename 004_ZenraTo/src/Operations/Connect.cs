/*
 * Establishes contact with the device by sending connect commands until one is acknowledged. A
 * single attempt with no transmit retries is made first, without resetting. After that, each round
 * resets the device through the optional resetter, flushes the stream and sends again with
 * maxTxRetries retries, for maxResetRetries + 1 rounds. Timeouts and operation errors only lead to
 * the next round, and the inherited _aborting flag is checked only after a timeout.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using ZenraTo.Commands;
using ZenraTo.Responses;
using System.Diagnostics;

namespace ZenraTo.Operations
{
    public class Connect : Operation
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private int maxResetRetries;
        private int maxTxRetries;
        private int rxTimeout;
        private IDeviceResetter resetter;

        public Connect(PacketStream stream, IDeviceResetter resetter, int maxResetRetries, int maxTxRetries, int rxTimeout)
            : base(stream)
        {
            this.resetter = resetter;
            // Negative retry counts are clamped to zero, so at least one reset round still runs.
            this.maxResetRetries = Math.Max(maxResetRetries, 0);
            this.maxTxRetries = Math.Max(maxTxRetries, 0);
            this.rxTimeout = rxTimeout;
        }

        protected override void RunOperation()
        {
            _logger.Trace("Beginning connect");

            stream.Flush();
            
            stream.Stream.ReadTimeout = rxTimeout;

			DeviceResponse response;
            try
            {
                commandTransceiver.MaxRetries = 0;
                response = commandTransceiver.SendCommandAndReceiveResponse(new ConnectCommand());
                if (response.IsAck)
                {
                    return;
                }
            }
            catch (TimeoutException te)
            {
                _logger.Trace("Connect Timeout, retrying.", te);
                if (_aborting)
                {
                    throw new OperationCanceledException("Connect Canceled");
                }
            }
            catch (OperationErrorException oee)
            {                
                _logger.Trace("Message error, retrying.", oee);
            }

            // With maxResetRetries 2 this loop runs three rounds, which makes four connect
            // attempts in all, counting the first.
            int i = 0;
            while (i < maxResetRetries + 1)
            {
                try
                {
                    i++;
                    if (resetter != null)
                    {
                        resetter.ResetDevice();
                    }
                    commandTransceiver.MaxRetries = maxTxRetries;
                    stream.Flush();
                    response = commandTransceiver.SendCommandAndReceiveResponse(new ConnectCommand());
                    if (response.IsAck)
                    {
                        return;
                    }

                    // The pause follows only a reply that is not an ACK; after an exception the
                    // next round starts at once.
                    Thread.Sleep(50);
                }
                catch (TimeoutException te)
                {
                    _logger.Trace("Connect Timeout, retrying.", te);
                    if (_aborting)
                    {
                        throw new OperationCanceledException("Connect Canceled");
                    }
                }
                catch (OperationErrorException oee)
                {
                    _logger.Trace("Message error, retrying.", oee);
                }
            }

            // Reached only when every round has ended without an ACK.
            throw new OperationErrorException("Connect Failed");
        }
    }
}
