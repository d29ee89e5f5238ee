using Cyreza.CyrezaLib;

namespace ZenraTo.Firmware
{
    /// <summary>
    /// One firmware image of a set. It is chosen for a device whose bootloader version lies in
    /// [MinBootloaderVersion, MaxBootloaderVersion], or reached by index from another image.
    /// A negative NextFirmwareIndex marks the last image of a chain.
    /// </summary>
    public abstract class Firmware
    {
        public FirmwareStream FirmwareStream { get; set; }
        public int NextFirmwareIndex { get; set; }
        public Version16 MinBootloaderVersion { get; set; }
        public Version16 MaxBootloaderVersion { get; set; }

        protected Firmware()
        {
            NextFirmwareIndex = -1;
        }
    }

    /// <summary>
    /// An image after which, when it ends a chain, the device is asked whether its user firmware
    /// is valid, unless IgnoreErrors is set.
    /// </summary>
    public class NormalFirmware : Firmware
    {
        public bool IgnoreErrors { get; set; }
    }

    /// <summary>
    /// An image the device checks; when the device answers a Verification NACK, the upload goes
    /// on with the image at ErrorFirmwareIndex.
    /// </summary>
    public class VerificationFirmware : Firmware
    {
        public int ErrorFirmwareIndex { get; set; }
    }
}
