using System;
using Cyreza.CyrezaLib;

namespace ZenraTo.Firmware
{
    /// <summary>
    /// The images of a firmware file, in file order.
    /// </summary>
    public class FirmwareSet
    {
        public Firmware[] FirmwareList { get; private set; }

        public FirmwareSet(Firmware[] firmwareList)
        {
            if (firmwareList == null)
            {
                throw new ArgumentNullException("firmwareList");
            }
            FirmwareList = firmwareList;
        }

        /// <summary>
        /// The first image made for the given bootloader version, or null.
        /// </summary>
        public Firmware GetFirmware(Version16 bootloaderVersion)
        {
            foreach (var firmware in FirmwareList)
            {
                if (bootloaderVersion >= firmware.MinBootloaderVersion && bootloaderVersion <= firmware.MaxBootloaderVersion)
                {
                    return firmware;
                }
            }
            return null;
        }

        /// <summary>
        /// The image at the index, or null when there is none.
        /// </summary>
        public Firmware GetFirmware(int index)
        {
            if (index < 0 || index >= FirmwareList.Length)
            {
                return null;
            }
            return FirmwareList[index];
        }

        /// <summary>
        /// The most bytes that can still be sent from the start of this image to the end of its
        /// chain, over every branch (the next image, and the error image of a verification image).
        /// </summary>
        public long GetMaxRemainingFirmwareLength(Firmware firmware)
        {
            return GetMaxRemainingFirmwareLength(firmware, FirmwareList.Length);
        }

        private long GetMaxRemainingFirmwareLength(Firmware firmware, int depth)
        {
            if (firmware == null || depth < 0)
            {
                return 0;
            }
            long next = GetMaxRemainingFirmwareLength(GetFirmware(firmware.NextFirmwareIndex), depth - 1);
            var verification = firmware as VerificationFirmware;
            if (verification != null)
            {
                next = Math.Max(next, GetMaxRemainingFirmwareLength(GetFirmware(verification.ErrorFirmwareIndex), depth - 1));
            }
            return firmware.FirmwareStream.Length + next;
        }
    }
}
