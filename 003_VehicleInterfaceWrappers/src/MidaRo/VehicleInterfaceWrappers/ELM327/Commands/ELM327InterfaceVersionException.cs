/*
 * Exception raised when an adapter's firmware version is below the required minimum; it keeps both
 * versions and puts them into its message.
 */
namespace MidaRo.VehicleInterfaceWrappers.ELM327.Commands
{
    using System;

    [Serializable]
    public class ELM327InterfaceVersionException
        : Exception
    {
        private Version _currentVersion;
        private Version _minVersion;

        /// <summary>
        /// Either version may be null, and String.Format renders a null argument as empty text in
        /// the message.
        /// </summary>
        public ELM327InterfaceVersionException(Version currentVersion
                                         , Version minVersion)
            : base(String.Format("Current interface version: {0} is incorrect, required: {1}!", currentVersion, minVersion))
        {
            this.InitCurrentVersion(currentVersion);
            this.InitMinVersion(minVersion);
        }

        public Version CurrentVersion => this._currentVersion;

        private void InitCurrentVersion(Version value)
        {
            this._currentVersion = value;
        }

        public Version MinVersion => this._minVersion;

        private void InitMinVersion(Version value)
        {
            this._minVersion = value;
        }
    }
}
