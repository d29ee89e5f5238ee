using System;
using System.Runtime.InteropServices;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    // Types of the SAE J2534-1 (04.04) pass-thru API as the driver library defines them. The API's
    // "unsigned long" is 32 bits (Windows), so every number here is a uint.

    /// <summary>
    /// Status codes returned by every PassThru function.
    /// </summary>
    public enum J2534Error
    {
        STATUS_NOERROR = 0x00,
        ERR_NOT_SUPPORTED = 0x01,
        ERR_INVALID_CHANNEL_ID = 0x02,
        ERR_INVALID_PROTOCOL_ID = 0x03,
        ERR_NULL_PARAMETER = 0x04,
        ERR_INVALID_IOCTL_VALUE = 0x05,
        ERR_INVALID_FLAGS = 0x06,
        ERR_FAILED = 0x07,
        ERR_DEVICE_NOT_CONNECTED = 0x08,
        ERR_TIMEOUT = 0x09,
        ERR_INVALID_MSG = 0x0A,
        ERR_INVALID_TIME_INTERVAL = 0x0B,
        ERR_EXCEEDED_LIMIT = 0x0C,
        ERR_INVALID_MSG_ID = 0x0D,
        ERR_DEVICE_IN_USE = 0x0E,
        ERR_INVALID_IOCTL_ID = 0x0F,
        ERR_BUFFER_EMPTY = 0x10,
        ERR_BUFFER_FULL = 0x11,
        ERR_BUFFER_OVERFLOW = 0x12,
        ERR_PIN_INVALID = 0x13,
        ERR_CHANNEL_IN_USE = 0x14,
        ERR_MSG_PROTOCOL_ID = 0x15,
        ERR_INVALID_FILTER_ID = 0x16,
        ERR_NO_FLOW_CONTROL = 0x17,
        ERR_NOT_UNIQUE = 0x18,
        ERR_INVALID_BAUDRATE = 0x19,
        ERR_INVALID_DEVICE_ID = 0x1A,
    }

    public enum J2534ProtocolID : uint
    {
        CAN = 0x05,
        ISO15765 = 0x06,
    }

    [Flags]
    public enum J2534PassThruConnectFlags : uint
    {
        None = 0,
    }

    [Flags]
    public enum J2534TxFlags : uint
    {
        NONE = 0,
        ISO15765_FRAME_PAD = 0x40,
    }

    public enum J2534FilterType : uint
    {
        PASS_FILTER = 0x01,
        FLOW_CONTROL_FILTER = 0x03,
    }

    /// <summary>
    /// Configuration parameter ids of GET_CONFIG/SET_CONFIG; the program passes them through as
    /// numbers.
    /// </summary>
    public enum J2534ConfigurationParameter : uint
    {
    }

    public enum IoctlId : uint
    {
        GET_CONFIG = 0x01,
        SET_CONFIG = 0x02,
        READ_VBATT = 0x03,
        CLEAR_TX_BUFFER = 0x07,
        CLEAR_RX_BUFFER = 0x08,
        CLEAR_PERIODIC_MSGS = 0x09,
        CLEAR_MSG_FILTERS = 0x0A,
        READ_PROG_VOLTAGE = 0x0E,
    }

    /// <summary>
    /// The native PASSTHRU_MSG: six 32-bit fields and a 4128-byte data buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct J2534PassThruMsg
    {
        public const int MaxDataSize = 4128;

        public J2534ProtocolID ProtocolID;
        public uint RxStatus;
        public J2534TxFlags TxFlags;
        public uint Timestamp;
        public uint DataSize;
        public uint ExtraDataIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxDataSize)]
        public byte[] Data;

        public J2534PassThruMsg(byte[] data, J2534TxFlags txFlags, J2534ProtocolID protocolID)
        {
            ProtocolID = protocolID;
            RxStatus = 0;
            TxFlags = txFlags;
            Timestamp = 0;
            DataSize = (uint)data.Length;
            ExtraDataIndex = 0;
            Data = new byte[MaxDataSize];
            data.CopyTo(Data, 0);
        }
    }

    /// <summary>
    /// The native SCONFIG entry: parameter id and value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigParamEntry
    {
        public uint Config;
        public uint Value;
    }

    /// <summary>
    /// The native SCONFIG_LIST: a count and a pointer to the entries. The entries array is pinned
    /// when set, so the driver reads and fills it in place; the pinning handle sits after the
    /// native fields, where the driver does not look.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ConfigParamList
    {
        public uint NumOfParams;
        private IntPtr configPtr;
        private IntPtr pinHandle;

        public ConfigParamEntry[] ConfigPtr
        {
            get { return pinHandle == IntPtr.Zero ? null : (ConfigParamEntry[])GCHandle.FromIntPtr(pinHandle).Target; }
            set
            {
                if (pinHandle != IntPtr.Zero)
                    GCHandle.FromIntPtr(pinHandle).Free();
                GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                pinHandle = GCHandle.ToIntPtr(handle);
                configPtr = handle.AddrOfPinnedObject();
            }
        }
    }
}
