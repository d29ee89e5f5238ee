/*
 * Carries a VehicleInterfaceExceptionType so that callers can branch on the kind of failure
 * without parsing the message.
 */
using System;

namespace MidaRo.VehicleInterfaceWrappers
{
    public enum VehicleInterfaceExceptionType
    {
        Unknown,
        InterfaceNotConnected,
        ReadTimeout,
        BusyResponsesNotSupported,
    }

    [Serializable]
    public class VehicleInterfaceException : Exception
    {
        public VehicleInterfaceException(VehicleInterfaceExceptionType exceptionType)
            : this(exceptionType, null)
        {
        }

        /// <summary>
        /// The message names the type and appends the inner message in parentheses when there is
        /// one, e.g. "Vehicle interface error: InterfaceNotConnected".
        /// </summary>
        public VehicleInterfaceException(VehicleInterfaceExceptionType exceptionType, Exception innerException)
            : base("Vehicle interface error: " + exceptionType + (innerException != null ? " (" + innerException.Message + ")" : ""), innerException)
        {
            ExceptionType = exceptionType;
        }

        public VehicleInterfaceExceptionType ExceptionType { get; private set; }
    }
}
