/*
 * Drives a calibration picker over the licensed installed platforms, each wrapped with its
 * calibrations and ordered by display text. The constructor expands the last-used platform, or
 * else the first, and selects its first calibration. A search string is pushed to every platform
 * as its filter. Only platforms that still have calibrations are kept, the first is expanded and
 * the rest collapsed, and its first filtered calibration is selected. Each non-null selection
 * saves its platform code to user settings and refreshes whether SelectCommand can run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Licensing;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class ChooseCalibrationViewModel : ViewModelBase
    {
        private IEnumerable<PlatformWithCalibrationsViewModel> filteredPlatforms;
        private string calibrationSearchString;
        private CalibrationViewModel selectedCalibration;
        private RelayCommand selectCommand;
        private RelayCommand clearSearchCommand;

        public ChooseCalibrationViewModel()
        {
            AvailablePlatforms = License.Current.AllowedInstalledPlatforms.Select(x => new PlatformWithCalibrationsViewModel(x)).OrderBy(x => x.DisplayText).ToArray();
            FilteredPlatforms = AvailablePlatforms;

            PlatformWithCalibrationsViewModel selectedPlatform = null;
            if (!string.IsNullOrEmpty(UserSettings.Current.LastPlatformCode))
            {
                // SingleOrDefault throws if two platforms share the saved code; an unknown code
                // just falls back to the first platform.
                var lastUsedPlatform = AvailablePlatforms.SingleOrDefault(x => x.PlatformCode == UserSettings.Current.LastPlatformCode);
                if (lastUsedPlatform != null)
                {
                    selectedPlatform = lastUsedPlatform;
                }
            }

            selectedPlatform = selectedPlatform ?? FilteredPlatforms.FirstOrDefault();

            if (selectedPlatform != null)
            {
                selectedPlatform.IsExpanded = true;
                // Goes through the property setter, so building the view model already saves
                // LastPlatformCode and creates SelectCommand.
                SelectedCalibration = selectedPlatform.Calibrations.FirstOrDefault();
            }
        }

        public IEnumerable<PlatformWithCalibrationsViewModel> AvailablePlatforms { get; private set; }

        public IEnumerable<PlatformWithCalibrationsViewModel> FilteredPlatforms { get => filteredPlatforms; private set => Set(ref filteredPlatforms, value); }

        public string CalibrationSearchString
        {
            get => calibrationSearchString;
            set
            {
                Set(ref calibrationSearchString, value);
                foreach (var platform in AvailablePlatforms)
                {
                    platform.Filter = calibrationSearchString;
                }

                // ToArray fixes the filtered list now, and the new array always differs from the
                // old one, so Set raises a change notification.
                FilteredPlatforms = AvailablePlatforms.Where(x => x.HasCalibrations).ToArray();
                SelectFirstCalibration();
            }
        }

        private void SelectFirstCalibration()
        {
            if (FilteredPlatforms.Any())
            {
                FilteredPlatforms.First().IsExpanded = true;
                foreach (var platform in FilteredPlatforms.Skip(1))
                {
                    platform.IsExpanded = false;
                }

                SelectedCalibration = FilteredPlatforms.First().FilteredCalibrations.FirstOrDefault();
            }
            else
            {
                // With no platform left the selection is cleared, which disables SelectCommand.
                SelectedCalibration = null;
            }
        }

        public CalibrationViewModel SelectedCalibration { get => selectedCalibration;
            set
            {
                Set(ref selectedCalibration, value);
                if (selectedCalibration != null)
                {
                    UserSettings.Current.LastPlatformCode = selectedCalibration.PlatformCode;
                    UserSettings.Current.SaveSettings();
                }

                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The action does nothing; only the can-execute check, true while a calibration is
        /// selected, matters.
        /// </summary>
        public RelayCommand SelectCommand => selectCommand ?? (selectCommand = new RelayCommand(() => { }, () => SelectedCalibration != null));

        /// <summary>
        /// Setting null runs the whole search setter, so every platform gets a null filter and the
        /// first platform's first filtered calibration is reselected.
        /// </summary>
        public RelayCommand ClearSearchCommand => clearSearchCommand ?? (clearSearchCommand = new RelayCommand(() => { CalibrationSearchString = null; }));
    }
}
