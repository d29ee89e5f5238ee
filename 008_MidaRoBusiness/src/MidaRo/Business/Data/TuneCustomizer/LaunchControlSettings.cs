namespace MidaRo.Business.Data.TuneCustomizer
{
    /// <summary>
    /// Launch control and no-lift shift as the tune customizer sets them. MaxSpeedForLaunchControl
    /// is in the raw MPH unit (Localization.UnitType.Custom_MPH_Raw).
    /// </summary>
    public class LaunchControlSettings
    {
        public bool EnableLaunchControl { get; set; }

        public float LaunchControlRPMLimit { get; set; }

        public float NoLiftShiftRPMLimit { get; set; }

        public float MaxSpeedForLaunchControl { get; set; }

        public float MinAPPForLaunchControl { get; set; }

        public bool LaunchControlMegaSpoolEnabled { get; set; }

        public float LaunchControlMegaSpoolRetard { get; set; }

        public bool NoLiftShiftMegaSpoolEnabled { get; set; }

        public float NoLiftShiftMegaSpoolRetard { get; set; }
    }
}
