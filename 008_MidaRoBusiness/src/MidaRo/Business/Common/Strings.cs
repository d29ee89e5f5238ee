/*
 * Holds the program's fixed English user-interface texts as static read-only properties. Each
 * getter returns a constant literal, so every call yields the same text. Callers fill any
 * placeholders themselves, for example with string.Format.
 */
namespace MidaRo.Business.Common
{
    public static class Strings
    {
        public static string CurrentVehicleViewModel_NoneSelected
        {
            get { return "None selected"; }
        }

        public static string PlatformDefinition_AdditionalInfo
        {
            get { return "unknown platform"; }
        }

        public static string download_window_title
        {
            get { return "Downloading update"; }
        }

        /// <summary>
        /// {0} is the file name, {1} its size in MB.
        /// </summary>
        public static string download_window_status
        {
            // With the 0.0 format the size keeps one decimal place, so a size of 3.14 reads as 3.1
            // MB, while the file name is inserted as given.
            get { return "Downloading {0} ({1:0.0} MB)..."; }
        }

        public static string eft_unsupported_platform
        {
            get { return "This tune is for a platform that this program does not support."; }
        }

        public static string eft_share_message
        {
            get { return "Sharing tunes is not available."; }
        }

        public static string eft_downloading_title
        {
            get { return "Downloading tune"; }
        }

        public static string eft_downloading_status
        {
            get { return "Downloading the tune from the online tune database..."; }
        }

        public static string eft_downloading_failed
        {
            get { return "The tune could not be downloaded."; }
        }

        public static string BT_Error_NoBluetoothRadio
        {
            get { return "No Bluetooth radio was found on this computer."; }
        }
    }
}
