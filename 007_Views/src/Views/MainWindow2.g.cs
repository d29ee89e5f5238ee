using System.Linq;

namespace Views {
    /// <summary>
    /// MainWindow2
    /// </summary>
    public sealed partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        private System.Nullable<bool> isAllowedCache;
        
        internal Telerik.Windows.Controls.RadTabControl MainTabControl;
        
        internal Telerik.Windows.Controls.RadDropDownButton MoreButton;
        
        internal Telerik.Windows.Controls.RadTabItem HomeTab;
        
        internal System.Windows.Controls.Frame ContentFrame;
        
        internal Telerik.Windows.Controls.RadTabItem TuneTab;
        
        internal Telerik.Windows.Controls.RadTabItem DiagnosticsTab;
        
        internal Telerik.Windows.Controls.RadTabItem SupportTab;
        
        internal Telerik.Windows.Controls.RadTabItem LogTab;
        
        internal System.Windows.Controls.Frame LogFrame;
        
        private bool contentLoaded;
        
        public MainWindow2() {
            this.InitializeComponent();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ManageVehiclesRequestMessage>(this, new System.Action<ManageVehiclesRequestMessage>(this.OnManageVehiclesRequest), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<CloseDropDownMessage>(this, new System.Action<CloseDropDownMessage>(this.OnCloseDropDown), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<EditVehicleDetailsMessage>(this, new System.Action<EditVehicleDetailsMessage>(this.OnEditVehicleDetails), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<EmailVehicleDetailsMessage>(this, new System.Action<EmailVehicleDetailsMessage>(this.OnEmailVehicleDetails), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ChangeVehicleRequestMessage>(this, new System.Action<ChangeVehicleRequestMessage>(this.OnChangeVehicleRequest), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<SaveLogMessage>(this, new System.Action<SaveLogMessage>(this.OnSaveLog), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<NewPresetMessage>(this, new System.Action<NewPresetMessage>(this.OnNewPreset), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<RestartMessage>(this, new System.Action<RestartMessage>(this.OnRestart), false);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ExitMessage>(this, new System.Action<ExitMessage>(this.OnExit), false);
        }
        
        internal bool IsAllowed() {
            if ((isAllowedCache.HasValue == false)) {
                isAllowedCache = new System.Nullable<bool>(this.ComputeIsAllowed());
            }
            return isAllowedCache.Value;
        }
        
        private bool ComputeIsAllowed() {
            return true;
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.IsAllowed() == false)) {
                this.TuneTab.Visibility = System.Windows.Visibility.Collapsed;
                this.LogTab.Visibility = System.Windows.Visibility.Collapsed;
                this.DiagnosticsTab.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (MidaRo.Business.Common.UserSettings.Current.FirstRun) {
                MidaRo.Business.Common.UserSettings.Current.FirstRun = false;
                MidaRo.Business.Common.UserSettings.Current.SaveSettings(false);
            }
            System.Action action = MainWindow2.ActionCache.pendingAction;
            if ((action == null)) {
                action = new System.Action(MainWindow2.ActionCache.Instance.TouchLocator);
                MainWindow2.ActionCache.pendingAction = action;
            }
            this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        
        private void OnTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (e.AddedItems.Contains(this.TuneTab)) {
                if ((this.TuneTab.Content == null)) {
                    this.TuneTab.Content = new TuneListControl();
                }
            }
            else if (e.AddedItems.Contains(this.LogTab)) {
                this.LogFrame.Navigate(new System.Uri(ResourceStrings.ale(-1919770973), System.UriKind.Relative));
            }
            else if (e.AddedItems.Contains(this.DiagnosticsTab)) {
                if ((this.DiagnosticsTab.Content == null)) {
                    this.DiagnosticsTab.Content = new DiagnosticsView();
                }
            }
            else if (e.AddedItems.Contains(this.SupportTab)) {
                if ((this.SupportTab.Content == null)) {
                    this.SupportTab.Content = new LogViewerView();
                }
            }
            foreach (System.Windows.Controls.ContentControl item in e.AddedItems.OfType<System.Windows.Controls.ContentControl>()) {
                IActivatable activatable = ((item.Content as IActivatable)
                            ?? (((System.Windows.FrameworkElement)(item.Content))?.DataContext as IActivatable));
                if ((activatable == null)) {
                    continue;
                }
                activatable.IsActive = true;
            }
            foreach (System.Windows.Controls.ContentControl item in e.RemovedItems.OfType<System.Windows.Controls.ContentControl>()) {
                IActivatable activatable = ((item.Content as IActivatable)
                            ?? (((System.Windows.FrameworkElement)(item.Content))?.DataContext as IActivatable));
                if ((activatable == null)) {
                    continue;
                }
                activatable.IsActive = false;
            }
        }
        
        internal void NavigateToSection(DialogService.WindowKind kind) {
            switch (kind) {
                case DialogService.WindowKind.Dashboard:
                case DialogService.WindowKind.Home:
                case DialogService.WindowKind.Restore:
                    this.MainTabControl.SelectedIndex = 0;
                    return;
                case DialogService.WindowKind.FlashTuneFile:
                case DialogService.WindowKind.Flashing:
                    this.MainTabControl.SelectedIndex = 1;
                    return;
                case DialogService.WindowKind.TuneCustomizer:
                    this.MainTabControl.SelectedIndex = 2;
                    return;
                case DialogService.WindowKind.Logging:
                case DialogService.WindowKind.DataLogs:
                    this.MainTabControl.SelectedIndex = 3;
                    return;
                case DialogService.WindowKind.DiagnoseASRendDR:
                    this.MainTabControl.SelectedIndex = 4;
                    return;
                case DialogService.WindowKind.GlobalSettings:
                case DialogService.WindowKind.Settings:
                case DialogService.WindowKind.ManageVehicles:
                    new ConfigDialog
                    {
                        Owner = this
                    }.ShowDialog();
                    return;
                case DialogService.WindowKind.ModuleSettings:
                case DialogService.WindowKind.HelpSupport:
                    new AboutWindow
                    {
                        Owner = this
                    }.ShowDialog();
                    return;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ale(-1919770811), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    ((MainWindow2)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    this.MainTabControl = ((Telerik.Windows.Controls.RadTabControl)(target));
                    this.MainTabControl.SelectionChanged += new Telerik.Windows.Controls.RadSelectionChangedEventHandler(this.OnTabSelectionChanged);
                    return;
                case 3:
                    this.MoreButton = ((Telerik.Windows.Controls.RadDropDownButton)(target));
                    return;
                case 4:
                    this.HomeTab = ((Telerik.Windows.Controls.RadTabItem)(target));
                    return;
                case 5:
                    this.ContentFrame = ((System.Windows.Controls.Frame)(target));
                    return;
                case 6:
                    this.TuneTab = ((Telerik.Windows.Controls.RadTabItem)(target));
                    return;
                case 7:
                    this.DiagnosticsTab = ((Telerik.Windows.Controls.RadTabItem)(target));
                    return;
                case 8:
                    this.SupportTab = ((Telerik.Windows.Controls.RadTabItem)(target));
                    return;
                case 9:
                    this.LogTab = ((Telerik.Windows.Controls.RadTabItem)(target));
                    return;
                case 10:
                    this.LogFrame = ((System.Windows.Controls.Frame)(target));
                    return;
            }
            this.contentLoaded = true;
        }
        
        private void OnManageVehiclesRequest(ManageVehiclesRequestMessage message) {
            this.NavigateToSection(message.Module);
        }
        
        private void OnCloseDropDown(CloseDropDownMessage message) {
            this.MoreButton.IsOpen = false;
        }
        
        private void OnEditVehicleDetails(EditVehicleDetailsMessage message) {
            TextEntryWindow wnd = new TextEntryWindow();
            wnd.Owner = this;
            wnd.ShowDialog();
        }
        
        private void OnEmailVehicleDetails(EmailVehicleDetailsMessage message) {
            SingleTextWindow wnd = new SingleTextWindow();
            wnd.Owner = this;
            wnd.ShowDialog();
        }
        
        private void OnChangeVehicleRequest(ChangeVehicleRequestMessage message) {
            ComponentHost wnd = new ComponentHost();
            wnd.Owner = this;
            wnd.ShowDialog();
        }
        
        private void OnSaveLog(SaveLogMessage message) {
            SaveLogDialog frm = new SaveLogDialog(new MidaRo.FrontEnd.ViewModel.SaveLogViewModel(message.GetDataLog()));
            frm.Owner = this;
            frm.ShowDialog();
        }
        
        private void OnNewPreset(NewPresetMessage message) {
            NewPresetWindow frm = new NewPresetWindow(new MidaRo.FrontEnd.ViewModel.NewDashboardPresetViewModel(message.GetPidGrid()));
            frm.Owner = this;
            frm.ShowDialog();
        }
        
        private void OnRestart(RestartMessage message) {
            this.Close();
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
        }
        
        private void OnExit(ExitMessage message) {
            this.Close();
        }
        
        [System.Serializable()]
        private sealed partial class ActionCache {
            
            public static System.Action pendingAction;
            
            public static readonly MainWindow2.ActionCache Instance = new MainWindow2.ActionCache();
        }
    }
}
