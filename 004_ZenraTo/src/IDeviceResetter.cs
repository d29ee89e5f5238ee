/*
 * Declares the RTS/DTR modes that are picked for each device ID, plus a contract for resetting a
 * device.
 */
using System.IO.Ports;

namespace ZenraTo
{
    public enum CommRtsControl
    {
        None = 0,
        SetOnOpen = 1,
        FlowControl = 2,
        SetDtrOnRtsOffOnOpen = 3,
    }
    public interface IDeviceResetter
    {
        bool IsHardwareResetter { get; }
        void ResetDevice();
    }
}
