using System;

namespace ZenraTo {
    /// <summary>
    /// A Exception  thrown when device does not respond
    /// with a valid response
    /// </summary>
    [System.Serializable]
    public class InvalidResponseReceivedException : Exception {

        /// <summary>
        /// Thrown for null or invalid responses and for non-retryable nacks; the operation layer
        /// wraps it as OperationErrorException.
        /// </summary>
        public InvalidResponseReceivedException() { }
        public InvalidResponseReceivedException(string message) : base(message) { }
        public InvalidResponseReceivedException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
