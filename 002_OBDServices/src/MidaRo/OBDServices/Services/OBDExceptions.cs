/*
 * Defines exceptions for failed OBD services, each carrying the service ID byte. The
 * negative-response subclass builds its message from the service ID in hex together with the
 * response code's name in OBDNegativeResponseType, or the code in hex when the enum has no name
 * for it. It keeps both the raw code byte and the parsed enum value.
 */
using System;

namespace MidaRo.OBDServices.Services
{
    [Serializable]
    public partial class OBDServiceException : Exception
    {
        /// <summary>
        /// ServiceID for the service that failed.
        /// </summary>
        private byte _ServiceID;

        /// <summary>
        /// Set by each constructor; the setter is protected so that subclasses can assign it too.
        /// </summary>
        public byte ServiceID
        {
            get
            {
                return _ServiceID;
            }
            protected set
            {
                _ServiceID = value;
            }
        }

        public OBDServiceException(byte serviceID) : base()
        {
            this.ServiceID = serviceID;
        }

        public OBDServiceException(string message, byte serviceID) :
            base(message)
        {
            this.ServiceID = serviceID;
        }
    }

    [Serializable()]
    public class OBDNegativeResponseException : OBDServiceException
    {
        private byte _ResponseCode;

        private OBDNegativeResponseType responseType;

        /// <summary>
        /// The message is built before the body runs, e.g. service 0x27 reads "Service 27 negative
        /// response: " followed by the code's enum name, or its two hex digits if unnamed.
        /// </summary>
        public OBDNegativeResponseException(byte serviceID, byte responseCode) :
            base(string.Format("Service {0:X2} negative response: {1}", serviceID,

            ResponseCodeToString(responseCode)))
        {
            this.ServiceID = serviceID;
            this.ResponseCode = responseCode;
            // Codes not defined in the enum map to Unknown, while ResponseCode still holds
            // the raw byte.
            if (Enum.IsDefined(typeof(OBDNegativeResponseType), responseCode))
            {
                this.ResponseType =
                    (OBDNegativeResponseType)responseCode;
            }
            else
            {
                this.ResponseType =
                    OBDNegativeResponseType.Unknown;
            }
        }

        /// <summary>
        /// A null or empty name from Enum.GetName selects the two-digit uppercase hex form instead.
        /// </summary>
        private static string ResponseCodeToString(byte responseCode)
        {
            string responseCodeName =
                Enum.GetName(typeof(OBDNegativeResponseType), responseCode);
            if (string.IsNullOrEmpty(responseCodeName))
            {
                responseCodeName = responseCode.ToString("X2");
            }

            return responseCodeName;
        }

        /// <summary>
        /// Holds the raw byte even when ResponseType is Unknown.
        /// </summary>
        public byte ResponseCode
        {
            get
            {
                return _ResponseCode;
            }
            private set
            {
                _ResponseCode = value;
            }
        }

        /// <summary>
        /// Parsed response code as an OBD negative response type.
        /// </summary>
        public OBDNegativeResponseType ResponseType
        {
            get
            {
                return responseType;
            }
            private set
            {
                responseType = value;
            }
        }
    }
}
