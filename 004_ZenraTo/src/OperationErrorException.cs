/*
 * Exception for failures the device reports, optionally carrying an ErrorCode that callers inspect
 * to choose recovery, such as the Sequence check during firmware upload. Constructors without a
 * code leave ErrorCode at the enum's default value.
 */
using System;

using ZenraTo.Commands;

namespace ZenraTo {
    /// <summary>
    /// An Exception thrown when the device reports an error
    /// </summary>
    public class OperationErrorException : System.Exception {
        public ErrorCode ErrorCode { get; set; }

        public OperationErrorException(string message) : base(message) { }
        public OperationErrorException(string message, Exception innerException)
            : base(message, innerException) { }
        public OperationErrorException(string message, ErrorCode errorCode)
            : base(message) {
            this.ErrorCode = errorCode;
        }
        public OperationErrorException(string message, Exception innerException, ErrorCode errorCode)
            : base(message, innerException) {
            this.ErrorCode = errorCode;
        }
    }
}
