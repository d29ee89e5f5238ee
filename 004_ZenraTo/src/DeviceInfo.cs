/*
 * Holds one element per bootloader query, each with its value, validity and update flag. Bulk
 * operations act across all of them: marking every value invalid, setting every update flag, and
 * copying values or flags into another DeviceInfo. Every bulk method walks the Elements list, so a
 * property added to the class only takes part once it is listed there as well.
 */
using Cyreza.CyrezaLib;

namespace ZenraTo
{
    /// <summary>
    /// The information the bootloader reports about the device, one element per query command.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfoElement<Version16> BootloaderVersion { get; set; }
        public DeviceInfoElement<ushort> ID { get; set; }
        public DeviceInfoElement<Version16> HWRevision { get; set; }
        public DeviceInfoElement<DeviceDateTime> InitDateTime { get; set; }
        public DeviceInfoElement<string> SerialNumber { get; set; }
        public DeviceInfoElement<string> DeviceName { get; set; }
        public DeviceInfoElement<ushort> ICID { get; set; }
        public DeviceInfoElement<string> NameEx { get; set; }
        public DeviceInfoElement<bool> IsInitialized { get; set; }
        public DeviceInfoElement<bool> ValidFirmwarePresent { get; set; }
        public DeviceInfoElement<OscInfo> OscInfo { get; set; }
        public DeviceInfoElement<Version24> MinFwVersion { get; set; }
        public DeviceInfoElement<FwInfo> FwInfo { get; set; }

        /// <summary>
        /// Every element is created up front so that the bulk methods never meet a null, as long as
        /// no caller sets a property to null.
        /// </summary>
        public DeviceInfo()
        {
            BootloaderVersion = new DeviceInfoElement<Version16>();
            ID = new DeviceInfoElement<ushort>();
            HWRevision = new DeviceInfoElement<Version16>();
            InitDateTime = new DeviceInfoElement<DeviceDateTime>();
            SerialNumber = new DeviceInfoElement<string>();
            DeviceName = new DeviceInfoElement<string>();
            ICID = new DeviceInfoElement<ushort>();
            NameEx = new DeviceInfoElement<string>();
            IsInitialized = new DeviceInfoElement<bool>();
            ValidFirmwarePresent = new DeviceInfoElement<bool>();
            OscInfo = new DeviceInfoElement<OscInfo>();
            MinFwVersion = new DeviceInfoElement<Version24>();
            FwInfo = new DeviceInfoElement<FwInfo>();
        }

        /// <summary>
        /// A fresh array is built on each read from the current property objects. Its fixed order
        /// is what the copy methods rely on to pair each source element with the same element of
        /// the destination.
        /// </summary>
        private DeviceInfoElement[] Elements
        {
            get
            {
                return new DeviceInfoElement[]
                {
                    BootloaderVersion, ID, HWRevision, InitDateTime, SerialNumber, DeviceName, ICID,
                    NameEx, IsInitialized, ValidFirmwarePresent, OscInfo, MinFwVersion, FwInfo,
                };
            }
        }

        /// <summary>
        /// Only IsValid is touched here; the update flags are left as they are.
        /// </summary>
        public void InvalidateAll()
        {
            foreach (var element in Elements)
            {
                element.IsValid = false;
            }
        }

        public void SetAllToUpdate(bool toUpdate)
        {
            foreach (var element in Elements)
            {
                element.ToUpdate = toUpdate;
            }
        }

        /// <summary>
        /// Copies values, validity and update flags.
        /// </summary>
        public void CopyTo(DeviceInfo destination)
        {
            CopyValuesTo(destination);
            CopyUpdateFlagsTo(destination);
        }

        /// <summary>
        /// Copies values and validity, leaving the destination's update flags as they are.
        /// </summary>
        public void CopyValuesTo(DeviceInfo destination)
        {
            var source = Elements;
            var target = destination.Elements;
            // Values are copied into the destination's existing element objects, which stay in
            // place rather than being replaced.
            for (int i = 0; i < source.Length; i++)
            {
                source[i].CopyValueTo(target[i]);
            }
        }

        public void CopyUpdateFlagsTo(DeviceInfo destination)
        {
            var source = Elements;
            var target = destination.Elements;
            for (int i = 0; i < source.Length; i++)
            {
                // A null destination throws when destination.Elements is read, before any flag is
                // copied.
                target[i].ToUpdate = source[i].ToUpdate;
            }
        }
    }
}
