using System;

namespace ZenraTo {
    /// <summary>
    /// A Exception thrown when an error with the underlying stream
    /// this class is reading/writing to causes an error.
    /// example: you are trying to write/read to a Serial port that
    /// got unplugged.
    /// </summary>
    [System.Serializable]
    public class StreamException : Exception {
        /// <summary>
        /// Callers receive this for I/O, access and send timeout failures, and after retries run
        /// out, so they can treat it as a lost link.
        /// </summary>
        public StreamException() { }
        public StreamException(string message) : base(message) { }
        public StreamException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
