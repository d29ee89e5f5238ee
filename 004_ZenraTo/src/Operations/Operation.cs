using System;

namespace ZenraTo.Operations
{
    /// <summary>
    /// Base of every operation: one run of protocol exchanges over a packet stream. Run applies
    /// the timeout and retry settings, reports 0 and 100 percent around RunOperation, and keeps
    /// IsActive set while it runs.
    /// </summary>
    public abstract class Operation : IOperation
    {
        protected PacketStream stream;
        protected CommandTransceiver commandTransceiver;
        protected bool _aborting;

        public event EventHandler<OperationProgressUpdateEventArgs> ProgressUpdate;

        public bool IsActive { get; private set; }
        public int MinRxTimeout { get; set; }
        public int MaxTxRetries { get; set; }
        public int MaxRxRetries { get; set; }

        protected Operation(PacketStream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this.stream = stream;
            commandTransceiver = new CommandTransceiver(stream);
        }

        public void Run()
        {
            IsActive = true;
            try
            {
                // A read timeout below MinRxTimeout is raised to it; an infinite one (negative)
                // stays.
                if (stream.Stream.ReadTimeout >= 0 && stream.Stream.ReadTimeout < MinRxTimeout)
                {
                    stream.Stream.ReadTimeout = MinRxTimeout;
                }
                // A command is resent after a send failure (CRC NACK) or a receive failure
                // (timeout); both share one count in the transceiver.
                commandTransceiver.MaxRetries = MaxTxRetries + MaxRxRetries;

                OnProgressUpdate(0);
                RunOperation();
                OnProgressUpdate(100);
            }
            finally
            {
                IsActive = false;
            }
        }

        public void Abort()
        {
            _aborting = true;
        }

        protected void OnProgressUpdate(int progressPercent)
        {
            var handler = ProgressUpdate;
            if (handler != null)
            {
                handler(this, new OperationProgressUpdateEventArgs(progressPercent));
            }
        }

        protected abstract void RunOperation();
    }
}
