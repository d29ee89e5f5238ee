using System.Linq;
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{
    partial class PlatformWithCalibrationsViewModel
    {
        /// <summary>
        /// One calibration per model of the platform, in the definitions' order. No filter is set
        /// yet, so the filtered list is the whole list.
        /// </summary>
        public PlatformWithCalibrationsViewModel(PlatformDefinition platformDefinition)
            : base(platformDefinition)
        {
            this.Calibrations = platformDefinition.Models.Select(m => new CalibrationViewModel(platformDefinition.Code, m)).ToArray();
            this.Filter = null;
        }

        public string DisplayText
        {
            get { return this.Name; }
        }

        /// <summary>
        /// The key the last used platform is stored under: UserSettings.LastPlatformCode holds the
        /// platform code of the chosen calibration.
        /// </summary>
        public string PlatformCode
        {
            get { return this.Code; }
        }

        public bool HasCalibrations
        {
            get { return this.FilteredCalibrations != null && this.FilteredCalibrations.Any(); }
        }
    }
}
