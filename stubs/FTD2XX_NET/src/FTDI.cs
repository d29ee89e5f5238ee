// Stand-in for the FTDI driver wrapper FTD2XX_NET (the managed wrapper over the native ftd2xx
// driver, which is not served). It holds only the members the program calls. Instead of asking
// a USB driver, it reads the attached devices from the environment variable FTD2XX_DEVICES:
// entries "serial|description|portPath" separated by ';', e.g. "A1B2C3|OBDLink SX|/tmp/ttyV1".
// The port path is what GetCOMPort reports (a serial device, e.g. one end of a socat pty pair).
// Without the variable no device is attached.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        private const string DevicesVariable = "FTD2XX_DEVICES";

        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        private sealed class Device
        {
            public string SerialNumber;
            public string Description;
            public string PortPath;
        }

        private Device _open;

        private static List<Device> ReadDevices()
        {
            var devices = new List<Device>();
            string value = Environment.GetEnvironmentVariable(DevicesVariable);
            if (string.IsNullOrEmpty(value))
                return devices;
            foreach (string entry in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                devices.Add(new Device
                {
                    SerialNumber = parts[0],
                    Description = parts.Length > 1 ? parts[1] : string.Empty,
                    PortPath = parts.Length > 2 ? parts[2] : string.Empty,
                });
            }
            return devices;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)ReadDevices().Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>Fills the caller's array with one node per attached device.</summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            List<Device> devices = ReadDevices();
            if (devicelist == null || devicelist.Length < devices.Count)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            for (int i = 0; i < devices.Count; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = devices[i].SerialNumber, Description = devices[i].Description };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            _open = ReadDevices().Find(d => d.SerialNumber == serialnumber);
            return _open == null ? FT_STATUS.FT_DEVICE_NOT_FOUND : FT_STATUS.FT_OK;
        }

        /// <summary>Reports the serial device path of the open device.</summary>
        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = _open?.PortPath;
            return _open == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        /// <summary>There is no latency timer behind a serial device path; only the open state is checked.</summary>
        public FT_STATUS SetLatency(byte Latency)
        {
            return _open == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (_open == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _open = null;
            return FT_STATUS.FT_OK;
        }
    }
}
