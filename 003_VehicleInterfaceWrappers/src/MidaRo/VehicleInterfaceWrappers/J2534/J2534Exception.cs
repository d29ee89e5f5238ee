/*
 * An exception that carries the J2534 status code of a failed driver call.
 */
using System;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    [Serializable]
    public class J2534Exception : Exception
    {
        private J2534Error errorCode;
        public J2534Exception(string message, J2534Error errorCode) : base(message)        
        {
            this.errorCode = errorCode;
        }
        public J2534Exception(string message, Exception innerException) : base(message, innerException)
        {
            // Failures that come from another exception, such as a DLL load error, carry
            // ERR_FAILED.
            this.errorCode = J2534Error.ERR_FAILED;
        }
        public J2534Error ErrorCode
        {

            get            
            {
                return this.errorCode; 
            }
        }
    }
}
