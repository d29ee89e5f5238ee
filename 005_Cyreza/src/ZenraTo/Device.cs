/*
 * Pairs an open device stream with the resetter that restarts the device, which may be null.
 */
using System.IO;
using System.IO.Ports;

namespace ZenraTo
{
    public class Device
    {
        public Stream Stream { get; set; }
        public IDeviceResetter Resetter { get; set; }

        public Device(Stream stream, IDeviceResetter resetter)
        {
            Stream = stream;
            Resetter = resetter;
        }
    }
}
