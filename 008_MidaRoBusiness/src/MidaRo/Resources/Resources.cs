namespace MidaRo.Resources
{
    public static class Resources
    {
        public static string DataLogs_Platform_Unknown
        {
            get { return "The platform of this data log is unknown. Choose the platform it was recorded on."; }
        }

        public static string ConfirmDashboardPresetDeletion
        {
            get { return "Are you sure you want to delete this dashboard preset?"; }
        }
    }
}
