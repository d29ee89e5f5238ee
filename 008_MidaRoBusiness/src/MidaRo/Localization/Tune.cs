namespace MidaRo.Localization
{
    public static class Tune
    {
        /// <summary>
        /// The description of the modification preset that turns variable valve timing off.
        /// </summary>
        public static string ModificationPreset_Vvtoff
        {
            get { return "VVT off"; }
        }

        public static string TuneCustomizer_Lc_AreYouSure_Msg
        {
            get { return "Launch control lets the engine rev against a limiter while the car stands. Are you sure you want to enable it?"; }
        }
    }
}
