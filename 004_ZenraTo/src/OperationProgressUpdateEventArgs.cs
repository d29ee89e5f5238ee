using System;

namespace ZenraTo
{
    /// <summary>
    /// Progress of an operation in percent, 0 to 100.
    /// </summary>
    public class OperationProgressUpdateEventArgs : EventArgs
    {
        public int ProgressPercent { get; private set; }

        public OperationProgressUpdateEventArgs(int progressPercent)
        {
            ProgressPercent = progressPercent;
        }
    }
}
