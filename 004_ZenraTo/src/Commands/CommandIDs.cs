namespace ZenraTo.Commands
{
    /// <summary>
    /// Command IDs as they come back in responses. Each equals the CommandCode that the request
    /// went out with, since a response is matched to its request by comparing the two.
    /// </summary>
    public class BaseCommandIDs
    {
        public const byte BASE_ZENRATO_RESET = CommandCode.Reset;
        public const byte BASE_CYREZA_CONNECT = CommandCode.Connect;
        public const byte BASE_CYREZA_BL_USER_START = CommandCode.StartUserFw;
        public const byte BASE_CYREZA_GET_BL_VERSION = CommandCode.GetVersion;
        public const byte BASE_CYREZA_BL_DEVICE_ID = CommandCode.GetDeviceID;
        public const byte BASE_CYREZA_BL_HW_REV = CommandCode.GetHWRevision;
        public const byte BASE_CYREZA_BL_INIT_DATE = CommandCode.GetInitDateTime;
        public const byte BASE_CYREZA_BL_SERIAL_NUMBER = CommandCode.GetSerialNumber;
        public const byte BASE_CYREZA_BL_DEVICE_NAME = CommandCode.GetDeviceName;
        public const byte BASE_CYREZA_BL_GET_IC_ID = CommandCode.GetICID;
        public const byte BASE_CYREZA_BL_DEVICE_NAME_EX = CommandCode.GetDeviceNameEx;
        public const byte BASE_CYREZA_BL_ID_INITIALIZED = CommandCode.IsDeviceInitialized;
        public const byte BASE_CYREZA_BL_IS_USER_FW_VALID = CommandCode.IsUserFWValid;
        public const byte BASE_CYREZA_BL_OSC_INFO = CommandCode.GetOscInfo;
        public const byte BASE_CYREZA_BL_ENABLE_FEATURE = CommandCode.EnableFeature;
        public const byte BASE_CYREZA_BL_ERASE_FIRMWARE = CommandCode.EraseUserFirmware;
        public const byte BASE_CYREZA_BL_FEATURES = CommandCode.GetFeatures;
        public const byte BASE_CYREZA_BL_VERSION_HISTORY = CommandCode.GetVersionHistory;
        public const byte BASE_CYREZA_BL_MIN_FW_VER = CommandCode.GetMinFwVer;
        public const byte BASE_CYREZA_BL_FW_INFO = CommandCode.GetFwInfo;
        public const byte BASE_CYREZA_BL_START_UPLOAD = CommandCode.StartUpload;
        public const byte BASE_CYREZA_BL_SEND_CHUNK = CommandCode.SendChunk;

        /// <summary>
        /// These two have no request in CommandCode; they take the last two 6-bit IDs, which no
        /// request uses.
        /// </summary>
        public const byte BASE_ZENRATO_FIRMWARE_CHUNK = 0x3E;
        public const byte BASE_CYREZA_BL_WRITE_FLASH = 0x3F;
    }

    public class CommandIDs : BaseCommandIDs
    {
    }
}
