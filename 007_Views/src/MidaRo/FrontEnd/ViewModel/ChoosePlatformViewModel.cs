/*
 * Lets the user pick one platform, by default from the licensed installed ones sorted by name, and
 * SetPlatforms can replace that list. The starting selection is the last-used platform, or else
 * the first. Each later non-null selection is written back to user settings as the last platform
 * code.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Licensing;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class ChoosePlatformViewModel : ViewModelBase
    {
        private string displayText = "&Choose the platform";
        private PlatformViewModel selectedPlatform;

        public ChoosePlatformViewModel()
        {
            AvailablePlatforms = License.Current.AllowedInstalledPlatforms.Select(x => new PlatformViewModel(x)).OrderBy(x => x.Name).ToArray();

            if (!string.IsNullOrEmpty(UserSettings.Current.LastPlatformCode))
            {
                var lastUsedPlatform = AvailablePlatforms.SingleOrDefault(x => x.Code == UserSettings.Current.LastPlatformCode);
                if (lastUsedPlatform != null)
                {
                    // Writes the field directly, so restoring the saved platform neither raises a
                    // change notification nor resaves the settings; only the fallback below goes
                    // through the setter.
                    selectedPlatform = lastUsedPlatform;
                }
            }

            if (SelectedPlatform == null)
            {
                SelectedPlatform = AvailablePlatforms.FirstOrDefault();
            }
        }

        /// <summary>
        /// Offers the given platforms instead of the licensed ones; the first is selected.
        /// </summary>
        public void SetPlatforms(IEnumerable<PlatformDefinition> platforms)
        {
            AvailablePlatforms = platforms.Select(x => new PlatformViewModel(x)).OrderBy(x => x.Name).ToArray();
            // The auto-property raises no notification itself, so bound lists would keep showing
            // the old platforms without this call.
            RaisePropertyChanged(nameof(AvailablePlatforms));
            // An empty sequence gives null here, and the setter then leaves the saved platform
            // code untouched.
            SelectedPlatform = AvailablePlatforms.FirstOrDefault();
        }

        public string DisplayText { get => displayText; set => Set(ref displayText, value); }

        public IEnumerable<PlatformViewModel> AvailablePlatforms { get; private set; }

        public PlatformViewModel SelectedPlatform
        {
            get => selectedPlatform; set
            {
                Set(ref selectedPlatform, value);
                if (selectedPlatform != null)
                {
                    UserSettings.Current.LastPlatformCode = selectedPlatform.Code;
                    UserSettings.Current.SaveSettings();
                }
            }
        }
    }
}
