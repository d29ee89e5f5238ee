namespace MidaRo.Localization
{
    public static class Updates
    {
        public static string Menu_UpdateOBDLinkSXFirmware
        {
            get { return "Update OBDLink SX firmware"; }
        }

        public static string UpdateFirmware_Msg_CommunicatingWithModule
        {
            get { return "Communicating with the module..."; }
        }

        public static string UpdateFirmware_Msg_UpdateComplete
        {
            get { return "The firmware update is complete."; }
        }
    }
}
