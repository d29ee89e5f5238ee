namespace MidaRo.Localization
{
    /// <summary>
    /// Unit names under which MeasurementUnit.RegisteredUnits holds units.
    /// </summary>
    public static class UnitType
    {
        public static string Custom_MPH
        {
            get { return "mph"; }
        }

        /// <summary>
        /// Speed as the tune customizer profile stores it: miles per hour.
        /// </summary>
        public static string Custom_MPH_Raw
        {
            get { return "mph (raw)"; }
        }
    }
}
