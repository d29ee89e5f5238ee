/*
 * Defines two exception types for the adapter layer: ELM327Exception carries an optional free-form
 * internal code with its message, and FTDIException carries the FTDI driver status that
 * accompanied a failure.
 */
namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    using System;
    using FTD2XX_NET;

    [Serializable]
    public class ELM327Exception
        : Exception
    {
        private string _internalCode;

        /// <summary>
        /// internalCode defaults to null, so InternalCode stays null unless a caller supplies one.
        /// </summary>
        public ELM327Exception(string message, string internalCode = null) : base(message)
        {
            this.InternalCode = internalCode;
        }

        public ELM327Exception(string message, Exception inner, string internalCode = null) : base(message, inner)
        {
            this.InternalCode = internalCode;
        }

        /// <summary>
        /// Unlike Status on FTDIException, this can be changed after construction.
        /// </summary>
        public string InternalCode
        {
            get
            {
                return this._internalCode;
            }

            set
            {
                this._internalCode = value;
            }
        }

    }

    [Serializable]
    public class FTDIException
        : Exception
    {
        private FTDI.FT_STATUS _status;

        /// <summary>
        /// This overload leaves Status at the enum's default value, because no status is given.
        /// </summary>
        public FTDIException(string message)
            : base(message)
        {
        }

        public FTDIException(string message, FTDI.FT_STATUS status)
            : base(message)
        {
            this.InitStatus(status);
        }

        public FTDIException(string message, Exception inner, FTDI.FT_STATUS status)
            : base(message, inner)
        {
            this.InitStatus(status);
        }

        public FTDI.FT_STATUS Status => this._status;

        private void InitStatus(FTDI.FT_STATUS value)
        {
            this._status = value;
        }
    }
}
