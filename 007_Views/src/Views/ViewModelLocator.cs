namespace Views {
    /// <summary>
    /// ViewModelLocator
    /// </summary>
    internal sealed partial class ViewModelLocator {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator() {
            // The provider delegate is built once and kept in DelegateCache, so every locator
            // instance installs the same one. SetLocatorProvider must run before any property
            // below is read, since they all resolve through ServiceLocator.Current.
            CommonServiceLocator.ServiceLocatorProvider locatorProvider = ViewModelLocator.DelegateCache.LocatorProvider;
            if ((locatorProvider == null)) {
                locatorProvider = new CommonServiceLocator.ServiceLocatorProvider(ViewModelLocator.DelegateCache.Instance.GetServiceLocator);
                ViewModelLocator.DelegateCache.LocatorProvider = locatorProvider;
            }
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(locatorProvider);
            GalaSoft.MvvmLight.Ioc.SimpleIoc g = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default;
            // Same once-only caching as the locator provider, so every locator registers the
            // identical License factory delegate.
            System.Func<MidaRo.Business.Licensing.License> p = ViewModelLocator.DelegateCache.LicenseFactory;
            if ((p == null)) {
                p = new System.Func<MidaRo.Business.Licensing.License>(ViewModelLocator.DelegateCache.Instance.cpc);
                ViewModelLocator.DelegateCache.LicenseFactory = p;
            }
            g.Register<MidaRo.Business.Licensing.License>(p);
            // Same caching pattern, written with ?? and assignment: the factory is created on the
            // first construction and reused afterwards.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.Business.Common.UserSettings>((ViewModelLocator.DelegateCache.UserSettingsFactory ?? (ViewModelLocator.DelegateCache.UserSettingsFactory = new System.Func<MidaRo.Business.Common.UserSettings>(ViewModelLocator.DelegateCache.Instance.GetUserSettings))));
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.Business.Common.IUIContext>((ViewModelLocator.DelegateCache.UiContextFactory ?? (ViewModelLocator.DelegateCache.UiContextFactory = new System.Func<MidaRo.Business.Common.IUIContext>(ViewModelLocator.DelegateCache.Instance.GetUIContext))));
            // Registered without a factory, so SimpleIoc builds these through their constructors
            // when first requested.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.MainViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.StartViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.SettingsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.EasyFlashViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.ChoosePlatformViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.ChooseCalibrationViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.LogViewerViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.ActivateViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.HelpSupportViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.EditVehicleDetailsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.EmailVehicleDetailsViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.ChooseVehicleViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.DashboardViewModel>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.FrontEnd.ViewModel.TuneCustomizerDisplayViewModel>();
        }
        
        /// <summary>
        /// Gets the MainViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.MainViewModel Main {
            get {
                // GetInstance without a key returns SimpleIoc's default instance, the same object
                // on every read, so Main's state is shared by all bindings.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.MainViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the StartViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.StartViewModel Start {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.StartViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the SettingsViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.SettingsViewModel Settings {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.SettingsViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the EasyFlashViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.EasyFlashViewModel EasyFlash {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.EasyFlashViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the ChoosePlatformViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.ChoosePlatformViewModel ChoosePlatform {
            get {
                // A new GUID key on every read makes SimpleIoc create a fresh view model each
                // time, so two pages binding ChoosePlatform never share state.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.ChoosePlatformViewModel>(System.Guid.NewGuid().ToString());
            }
        }
        
        /// <summary>
        /// Gets the ChooseCalibrationViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.ChooseCalibrationViewModel ChooseCalibration {
            get {
                // Fresh instance per read, as for ChoosePlatform.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.ChooseCalibrationViewModel>(System.Guid.NewGuid().ToString());
            }
        }
        
        /// <summary>
        /// Gets the LogViewerViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.LogViewerViewModel LogViewer {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.LogViewerViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the ActivateViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.ActivateViewModel Activate {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.ActivateViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the HelpSupportViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.HelpSupportViewModel HelpSupport {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.HelpSupportViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the EditVehicleDetailsViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.EditVehicleDetailsViewModel EditVehicleDetails {
            get {
                // Fresh instance per read, as for ChoosePlatform.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.EditVehicleDetailsViewModel>(System.Guid.NewGuid().ToString());
            }
        }
        
        /// <summary>
        /// Gets the EmailVehicleDetailsViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.EmailVehicleDetailsViewModel EmailVehicleDetails {
            get {
                // Fresh instance per read, as for ChoosePlatform.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.EmailVehicleDetailsViewModel>(System.Guid.NewGuid().ToString());
            }
        }
        
        /// <summary>
        /// Gets the ChooseVehicleViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.ChooseVehicleViewModel ChooseVehicle {
            get {
                // Fresh instance per read, as for ChoosePlatform.
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.ChooseVehicleViewModel>(System.Guid.NewGuid().ToString());
            }
        }
        
        /// <summary>
        /// Gets the DashboardViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.DashboardViewModel Dashboard {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.DashboardViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the TuneCustomizerDisplayViewModel property binding in the ViewModelLocator.
        /// </summary>
        public MidaRo.FrontEnd.ViewModel.TuneCustomizerDisplayViewModel TuneCustomizerDisplay {
            get {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<MidaRo.FrontEnd.ViewModel.TuneCustomizerDisplayViewModel>();
            }
        }
        
        public static void Touch() {
        }
        
        [System.Serializable()]
        private sealed partial class DelegateCache {
            
            /// <summary>
            /// Instance is the target object of every cached delegate below. Each static field
            /// stays null until a ViewModelLocator constructor first fills it.
            /// </summary>
            public static readonly ViewModelLocator.DelegateCache Instance = new ViewModelLocator.DelegateCache();
            
            public static CommonServiceLocator.ServiceLocatorProvider LocatorProvider;
            
            public static System.Func<MidaRo.Business.Licensing.License> LicenseFactory;
            
            public static System.Func<MidaRo.Business.Common.UserSettings> UserSettingsFactory;
            
            public static System.Func<MidaRo.Business.Common.IUIContext> UiContextFactory;
        }
    }
}
