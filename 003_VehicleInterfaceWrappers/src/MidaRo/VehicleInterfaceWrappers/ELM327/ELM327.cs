using InTheHand.Net;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MidaRo.Infrastructure;
using MidaRo.VehicleInterfaceWrappers.ELM327;
using MidaRo.VehicleInterfaceWrappers.ELM327.Commands;

/// <summary>
/// Picks the connection wrapper by probing the adapter, first with the CYREZA identify command and
/// then with the ELM327 device command.
/// </summary>
internal sealed class ElmInterfaceDetector
{
    /// <summary>
    /// Minimum firmware per CYREZA chip. A chip that is not listed makes SupportsVersion return false,
    /// so detection falls through to the AT@1 probe.
    /// </summary>
    private static readonly Dictionary<string, Version> MinimumVersions;
    private static readonly Regex ChipVersionRegex;
    private static readonly Regex VersionRegex;

    static ElmInterfaceDetector()
    {
        //
        // ELM Electronics ELM327 AT Commands reference
        // http://elmelectronics.com/DSheets/ELM327DS.pdf
        //
        MinimumVersions = new Dictionary<string, Version>
        {
            {"CYREZA1110", new Version(4, 5, 0)},
            {"CYREZA1120", new Version(5, 1, 1)},
            {"CYREZA1130", new Version(4, 3, 2)},
            {"CYREZA2120", new Version(4, 5, 15)},
            {"CYREZA1150", new Version(4, 3, 0)},
        };
        ChipVersionRegex = new Regex(@"(?<Chip>(CYREZA[\d]\d)[0]),\s(?<Current>[\d]\.[\d].[\d])", RegexOptions.Compiled);
        VersionRegex = new Regex(@"(?<Current>[\d]\.[\d].[\d])", RegexOptions.Compiled);
    }

    #region Public Static Interface

    /// <summary>
    /// The probe order matters. An ELM327Exception from either probe is swallowed so the next probe
    /// still runs. ELM327InterfaceVersionException derives directly from Exception, so a too-old
    /// firmware escapes this method instead of falling through to AT@1.
    /// </summary>
    public static IElmConnection DetectInterface(Stream stream)
    {
        // 1. Try to execute "STI" command (CYREZA Device Identify command)
        try
        {
            var commandSTI = new ElmCommand(stream, "STI", false, null);

            // Execute and wait for complete
            commandSTI.Execute();

            ParseVersion(commandSTI.GetResponse(), out string chip, out Version version);

            if (SupportsVersion(chip, version))
                return new ElmConnection(stream, version);
        }
        catch (ELM327Exception)
        {
        }

        // 2. Try to execute "AT@1" command (ELM327Dev device)
        try
        {
            var commandAT1 = new ElmCommand(stream, "AT@1", false, null);

            // Execute and wait for complete
            commandAT1.Execute();

            // Get device string
            Match match = VersionRegex.Match(commandAT1.GetResponse());
            // A response containing "1.4.3" parses to Version(1, 4, 3). A response without a match
            // falls through to the final throw.
            if (match.Success)
                return new ElmConnection(stream, Version.Parse(match.Groups["Current"].Value));
        }
        catch (ELM327Exception)
        {
        }

        // If no recognized device, throw Exception
        throw new ELM327Exception($"Failed to recognize connected device!");
    }

    #endregion

    #region Private Static API

    /// <summary>
    /// Both outputs stay null when the response is "NoChip" or does not match ChipVersionRegex.
    /// </summary>
    private static void ParseVersion(string ver, out string chip, out Version version)
    {
        chip = null;
        version = null;

        if (ver == "NoChip")
            return;

        Match result = ChipVersionRegex.Match(ver);

        if (result.Success)
        {
            chip = result.Groups["Chip"].Value;
            version = Version.Parse(result.Groups["Current"].Value);
        }
    }

    /// <summary>
    /// Returns false for null input or an unlisted chip. Throws for a listed chip below its
    /// minimum: for example, 4.5.0 on CYREZA2120 fails because Version compares component by component
    /// and 0 &lt; 15.
    /// </summary>
    private static bool SupportsVersion(string chip, Version version)
    {
        if (chip is null || version is null)
            return false;

        if (MinimumVersions.TryGetValue(chip, out Version minVersion))
        {
            if (version >= minVersion)
            {
                return true;
            }
            else
            {
                throw new ELM327InterfaceVersionException(version, minVersion);
            }
        }

        return false;
    }

    #endregion
}

namespace MidaRo.VehicleInterfaceWrappers.ELM327
{
    public class BluetoothELM327Enumerator
        : IVehicleInterfaceEnumerator
    {
        public IEnumerable<IVehicleInterfaceDescription> EnumerateInterfaces()
        {
            try
            {
                // ToArray runs inside the using block so discovery finishes before the client is
                // disposed.
                using (var client = new BluetoothClient())
                {
                    // List all bluetooth devices (Do Not Filter!)
                    var devices
                        = client.DiscoverDevices(Int32.MaxValue, true, true, false, false);

                    // Return ALL devices discovered
                    return devices.Select(device => new BluetoothELM327InterfaceDescription(device)).ToArray();
                }
            }
            catch (PlatformNotSupportedException)
            {
                // Where no Bluetooth stack is available, the list is empty instead of failing.
                return Enumerable.Empty<IVehicleInterfaceDescription>();
            }
        }
    }

    public class BluetoothELM327InterfaceDescription
        : IVehicleInterfaceDescription
        , IXmlPersistable
    {
        private BluetoothDeviceInfo _deviceInfo;

        public BluetoothELM327InterfaceDescription(BluetoothDeviceInfo deviceInfo)
        {
            InitDeviceInfo(deviceInfo);
        }

        public BluetoothELM327InterfaceDescription(XElement xElement)
        {
            this.LoadFromXml(xElement);
        }

        public BluetoothDeviceInfo DeviceInfo => this._deviceInfo;

        private void InitDeviceInfo(BluetoothDeviceInfo value)
        {
            this._deviceInfo = value;
        }

        public string Name
        {
            get 
            { 
                return this.DeviceInfo.DeviceName; 
            }
        }

        public string Vendor
        {
            get { return string.Empty; }
        }

        public VehicleInterfaceType InterfaceType
        {
            get { return VehicleInterfaceType.Bluetooth; }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Two descriptions are equal when their device addresses match. GetHashCode hashes the
        /// same address so equal items share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BluetoothELM327InterfaceDescription)
            {
                return (obj as BluetoothELM327InterfaceDescription).DeviceInfo.DeviceAddress == this.DeviceInfo.DeviceAddress;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            var address = this.DeviceInfo?.DeviceAddress;
            return address is null ? 0 : address.GetHashCode();
        }

        /// <summary>
        /// Reads the Int64 written by SaveToXml under the element named BluetoothAddress. If that
        /// element is missing, the explicit cast of a null XElement to long throws.
        /// </summary>
        public void LoadFromXml(XElement element)
        {
            var address
                = new BluetoothAddress((long)element.Element(nameof(BluetoothAddress)));

            this.InitDeviceInfo(new BluetoothDeviceInfo(address));
        }

        public void SaveToXml(XElement element)
        {
            element.SetElementValue(nameof(BluetoothAddress), this.DeviceInfo.DeviceAddress.ToInt64());
        }
    }
}
