/*
 * Two WPF view models for the start screen built on MvvmLight. StartViewModel reads
 * License.Current once in its constructor and copies it into properties whose private setters
 * raise no change notification, so bindings see a snapshot taken at construction. Only
 * LatestUpdate notifies, because it is filled by an update check that finishes later.
 * TuneCustomizerDisplayViewModel holds the current vehicle's tune customizer profile and reloads
 * it on each VehicleChangedMessage. Its getters turn a missing profile into false, NaN or "None".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Common;
using MidaRo.Business.Licensing;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Vehicles;
using MidaRo.Business.Data.Updates;

namespace MidaRo.FrontEnd.ViewModel
{
    /// <summary>
    /// Every setter except LatestUpdate's is a plain field write without RaisePropertyChanged, so
    /// assigning a new value after construction would not refresh a bound view.
    /// </summary>
    internal class StartViewModel : ViewModelBase
    {
        private readonly IUIContext uiContext;

        private string licenseName;

        private string company;

        private string licenseType;

        private DateTime? licenseValidFrom;

        private DateTime? licenseValidTo;


        private string licenseID;

        private bool canConnectToVehicle;

        private bool firstRun;

        private bool licenseHasExpiration;

        private IEnumerable<string> licensePlatforms;

        private bool licenseHasPlatforms;

        private IEnumerable<string> licenseVehicles;

        private bool licenseHasVehicles;

        private IEnumerable<string> installedPlatforms;

        private bool isTunerLicense;

        private bool unlimitedFlashing;

        private bool canUpgradeLicense;

        private RelayCommand visitTunerPortalCommand;

        private RelayCommand updateLicenseCommand;

        private RelayCommand manageLicenseCommand;

        private CurrentVehicleViewModel currentVehicle;

        private bool multipleCarsAllowed;

        private ObservableTask<UpdateViewModel> latestUpdate;

        public StartViewModel(UserSettings userSettings, IUIContext uiContext)
        {
            License current = License.Current;
            LicenseName = current.FullName;
            LicenseCompany = current.Company;
            LicenseType = current.TypeName;
            IsTunerLicense = current.BuildType == BuildType.Tuner;
            // Non-tuner builds can always connect. A tuner build can connect only when the license
            // reports allowed installed platforms, so a tuner license with
            // HasAllowedInstalledPlatforms false gives false here.
            CanConnectToVehicle = !IsTunerLicense || current.HasAllowedInstalledPlatforms;
            // Only the Expiring validity counts as having an expiration; any other LicenseValidity
            // value leaves this false even though ValidFrom and ValidTo are still copied below.
            LicenseHasExpiration = (current.Validity == LicenseValidity.Expiring);
            LicenseValidFrom = current.ValidFrom;
            LicenseValidTo = current.ValidTo;
            LicenseID = current.ID;
            UnlimitedFlashing = current.UnlimitedFlashing;
            // string.Contains is ordinal and case-sensitive, so only a type name containing "Demo"
            // exactly as written allows an upgrade; "demo" would not.
            CanUpgradeLicense = current.TypeName.Contains("Demo");
            var plats = new List<string>();

            // Each allowed platform code is looked up. A code that GetByCode cannot resolve is
            // still shown, as the raw code followed by " (unknown platform)", so the list has one
            // entry per allowed code.
            foreach (string item in current.AllowedPlatforms)
            {
                PlatformDefinition byCode = PlatformDefinition.GetByCode(item);

                if (byCode != null)
                {
                    plats.Add(byCode.Name);
                }
                else
                {
                    plats.Add(item + " (unknown platform)");
                }
            }

            LicensePlatforms = plats;
            // Computed once from the list just built; an empty AllowedPlatforms gives false, which
            // the view can use to hide the section.
            LicenseHasPlatforms = LicensePlatforms.Count() > 0;

            // ToArray fixes the vehicle codes at this moment, so later enumeration by the view
            // does not rerun the query against current.Vehicles.
            LicenseVehicles = current.Vehicles.Select((VehicleDefinition vehicle) => vehicle.Code).ToArray();
            LicenseHasVehicles = LicenseVehicles.Any();

            // Lists every platform PlatformDefinition reports as available, independent of what
            // the license allows.
            InstalledPlatforms = PlatformDefinition.AvailablePlatforms.Select((PlatformDefinition p) => p.Name).ToArray();
            FirstRun = userSettings.FirstRun;

            CurrentVehicle = new CurrentVehicleViewModel(uiContext);
            MultipleCarsAllowed = true;
            // uiContext must be stored before CheckForUpdates starts on the next step, because
            // that method passes the field to UpdateViewModel once the check completes.
            this.uiContext = uiContext;

            // The update check starts here, during construction. ObservableTask wraps the running
            // task so the view can bind to its result when it arrives, instead of the constructor
            // blocking on it.
            LatestUpdate = new ObservableTask<UpdateViewModel>(CheckForUpdates());
        }

        public string LicenseName
        {
            get
            {
                return licenseName;
            }
            private set
            {
                licenseName = value;
            }
        }

        /// <summary>
        /// Evaluated on each read, so it is false for both a null and an empty name.
        /// </summary>
        public bool LicenseNameSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(LicenseName);
            }
        }

        public string LicenseCompany
        {
            get
            {
                return company;
            }
            private set
            {
                company = value;
            }
        }

        public bool LicenseCompanySpecified
        {
            get
            {
                return !string.IsNullOrEmpty(LicenseCompany);
            }
        }

        public string LicenseType
        {
            get
            {
                return licenseType;
            }
            private set
            {
                licenseType = value;
            }
        }

        public DateTime? LicenseValidFrom
        {
            get
            {
                return licenseValidFrom;
            }
            private set
            {
                licenseValidFrom = value;
            }
        }

        public DateTime? LicenseValidTo
        {
            get
            {
                return licenseValidTo;
            }
            private set
            {
                licenseValidTo = value;
            }
        }

        public string LicenseID
        {
            get
            {
                return licenseID;
            }
            private set
            {
                licenseID = value;
            }
        }

        public bool CanConnectToVehicle
        {
            get
            {
                return canConnectToVehicle;
            }
            private set
            {
                canConnectToVehicle = value;
            }
        }

        public bool FirstRun
        {
            get
            {
                return firstRun;
            }
            private set
            {
                firstRun = value;
            }
        }

        public bool LicenseHasExpiration
        {
            get
            {
                return licenseHasExpiration;
            }
            private set
            {
                licenseHasExpiration = value;
            }
        }

        public IEnumerable<string> LicensePlatforms
        {
            get
            {
                return licensePlatforms;
            }
            private set
            {
                licensePlatforms = value;
            }
        }

        public bool LicenseHasPlatforms
        {
            get
            {
                return licenseHasPlatforms;
            }
            private set
            {
                licenseHasPlatforms = value;
            }
        }

        public IEnumerable<string> LicenseVehicles
        {
            get
            {
                return licenseVehicles;
            }
            private set
            {
                licenseVehicles = value;
            }
        }

        public bool LicenseHasVehicles
        {
            get
            {
                return licenseHasVehicles;
            }
            private set
            {
                licenseHasVehicles = value;
            }
        }

        public IEnumerable<string> InstalledPlatforms
        {
            get
            {
                return installedPlatforms;
            }
            private set
            {
                installedPlatforms = value;
            }
        }

        public bool IsTunerLicense
        {
            get
            {
                return isTunerLicense;
            }
            private set
            {
                isTunerLicense = value;
            }
        }

        public bool UnlimitedFlashing
        {
            get
            {
                return unlimitedFlashing;
            }
            private set
            {
                unlimitedFlashing = value;
            }
        }

        public bool CanUpgradeLicense
        {
            get
            {
                return canUpgradeLicense;
            }
            private set
            {
                canUpgradeLicense = value;
            }
        }

        /// <summary>
        /// The command is created on first access and cached in its field, so every later read
        /// returns the same instance.
        /// </summary>
        public RelayCommand VisitTunerPortalCommand => visitTunerPortalCommand ?? (visitTunerPortalCommand = new RelayCommand(delegate
        {
        }));

        /// <summary>
        /// Executing the command forwards to the public UpdateLicense method, so both paths run the
        /// same code.
        /// </summary>
        public RelayCommand UpdateLicenseCommand => updateLicenseCommand ?? (updateLicenseCommand = new RelayCommand(delegate
        {
            UpdateLicense();
        }));

        public RelayCommand ManageLicenseCommand => manageLicenseCommand ?? (manageLicenseCommand = new RelayCommand(delegate
        {
        }));

        public CurrentVehicleViewModel CurrentVehicle
        {
            get
            {
                return currentVehicle;
            }
            private set
            {
                currentVehicle = value;
            }
        }

        public bool MultipleCarsAllowed
        {
            get
            {
                return multipleCarsAllowed;
            }
            private set
            {
                multipleCarsAllowed = value;
            }
        }

        /// <summary>
        /// The only setter that uses Set, which raises PropertyChanged when the reference actually
        /// changes.
        /// </summary>
        public ObservableTask<UpdateViewModel> LatestUpdate
        {
            get
            {
                return latestUpdate;
            }
            private set
            {
                Set(ref latestUpdate, value);
            }
        }

        /// <summary>
        /// Fixed to false, so anything bound to it always sees licensing as not dynamic.
        /// </summary>
        public bool DynamicLicensing => false;

        public void UpdateLicense()
        {
        }

        /// <summary>
        /// Awaits UpdateManager.CheckAsync. A null result yields null, which callers read as no
        /// update available; otherwise the update is wrapped with the stored uiContext for display.
        /// </summary>
        private async Task<UpdateViewModel> CheckForUpdates()
        {
            Update update = await UpdateManager.CheckAsync();
            return (update != null) ? new UpdateViewModel(update, uiContext) : null;
        }
    }
    public class TuneCustomizerDisplayViewModel : ViewModelBase
    {
        private IUIContext uiContext;
        private MidaRo.Business.Data.TuneCustomizer.TuneCustomizerProfile customizerProfile;

        /// <summary>
        /// The profile is null when VehicleManager has no current vehicle, and every getter below
        /// handles that case.
        /// </summary>
        public TuneCustomizerDisplayViewModel(IUIContext uiContext)
        {
            this.uiContext = uiContext;
            customizerProfile = VehicleManager.Instance.CurrentVehicle?.GetTuneCustomizerProfile();

            // Registration is keyed on this instance. On each vehicle change the profile is
            // re-read, and RaisePropertyChanged with an empty name tells WPF that all properties
            // changed, so every getter is re-evaluated at once.
            MessengerInstance.Register<VehicleChangedMessage>(this, (message) =>
            {
                this.customizerProfile = VehicleManager.Instance.CurrentVehicle?.GetTuneCustomizerProfile();
                this.RaisePropertyChanged(string.Empty);
            });
        }

        public string SpecialFeatures
        {
            get
            {
                // Block modifications are shown one per line, or "None" when there is no profile
                // or the list is empty.
                var blockModifications = this.customizerProfile?.BlockModifications;
                return this.JoinStrings(blockModifications);
            }
        }

        public bool LaunchControlPresent
        {
            get { return customizerProfile?.LaunchControlPresent ?? false; }
        }

        public bool EnableLaunchControl
        {
            // The null-conditional guards only the profile. When a profile exists, its
            // LaunchControlSettings must be non-null for this and the following launch control
            // getters.
            get { return customizerProfile?.LaunchControlSettings.EnableLaunchControl ?? false; }
        }

        public float LaunchControlRPMLimit
        {
            // NaN rather than 0 marks a missing profile, so a real limit of 0 stays
            // distinguishable from no data.
            get { return customizerProfile?.LaunchControlSettings.LaunchControlRPMLimit ?? float.NaN; }
        }

        public bool LaunchControlMegaSpoolEnabled
        {
            get { return customizerProfile?.LaunchControlSettings.LaunchControlMegaSpoolEnabled ?? false; }
        }

        /// <summary>
        /// Follows the same NaN fallback as LaunchControlRPMLimit when no profile is loaded.
        /// </summary>
        public float NoLiftShiftRPMLimit
        {
            get { return customizerProfile?.LaunchControlSettings.NoLiftShiftRPMLimit ?? float.NaN; }
        }

        public bool NoLiftShiftMegaSpoolEnabled
        {
            get { return customizerProfile?.LaunchControlSettings.NoLiftShiftMegaSpoolEnabled ?? false; }
        }

        public string Modifications
        {
            get
            {
                var modifications = this.customizerProfile?.ModificationPresets;
                return this.JoinStrings(modifications);
            }
        }

        /// <summary>
        /// Disabled DTCs are joined one per line with the same "None" fallback as the other lists.
        /// </summary>
        public string DisabledDTCs
        {
            get
            {
                var dtcs = this.customizerProfile?.DisabledDTCs;
                return this.JoinStrings(dtcs);
            }
        }

        private System.Windows.Input.ICommand showTuneCustomizerCommand;
        public System.Windows.Input.ICommand ShowTuneCustomizerCommand
        {
            get
            {
                // Lazily created and cached like the commands in StartViewModel; executing it asks
                // uiContext to open the tune customizer window.
                return this.showTuneCustomizerCommand ?? 
                    (this.showTuneCustomizerCommand = new RelayCommand(() => this.ShowTuneCustomizer()));
            }
        }

        private void ShowTuneCustomizer()
        {
            this.uiContext.ShowTuneCustomizerWindow();
        }

        /// <summary>
        /// Joins elements with Environment.NewLine. A null sequence, an empty one, or one whose
        /// text joins to nothing all yield "None". For example, two elements "A" and "B" give "A",
        /// a newline, then "B", while a single empty string gives "None".
        /// </summary>
        private string JoinStrings<T>(IEnumerable<T> elements)
        {
            var str = elements != null ? string.Join(Environment.NewLine, elements) : null;

            if (string.IsNullOrEmpty(str))
            {
                str = "None";
            }

            return str;
        }
    }
}
