namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    public static class ELM327Constants
    {
        /// <summary>
        /// The FTDI device description of a vLinker USB adapter.
        /// </summary>
        public const string VLinkerOBDDeviceName = "vLinker OBD";

        public const string VGateVendor = "Vgate";
    }

    /// <summary>
    /// Element names of a stored FTDI-based description (the same as OBDLinkSXInterfaceDescription
    /// writes).
    /// </summary>
    internal static class Elements
    {
        public const string SerialNumber = "SerialNumber";
        public const string DeviceName = "Name";
        public const string LastBaudRate = "LastBaudRate";
    }
}
