/*
 * Backs the main window: it builds the current-vehicle view model once from the UI context,
 * exposes the license flag and product title for display, and turns the settings and help-support
 * buttons into messenger requests. It opens no window itself. Each command sends a
 * ManageVehiclesRequestMessage carrying the window kind, and a recipient of that message acts on
 * it.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MidaRo.Business.Common;
using MidaRo.Business.Licensing;
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class MainViewModel : ViewModelBase
    {
        #region Fields

        private CurrentVehicleViewModel currentVehicle;
        private ICommand showSettingsCommand;
        private ICommand showHelpSupportCommand;

        #endregion

        #region Constructor

        public MainViewModel(IUIContext uiContext)
        {
            // Created once here; the setter is private, so this instance lasts as long as the view
            // model.
            this.CurrentVehicle = new CurrentVehicleViewModel(uiContext);
        }

        #endregion

        #region Properties

        public CurrentVehicleViewModel CurrentVehicle
        {
            get { return this.currentVehicle; }
            private set { this.currentVehicle = value; }
        }

        public bool LicenseCanFlash
        {
            // Read from License.Current at each get and no change is raised, so a binding sees a
            // new value only when it reads again.
            get { return License.Current.CanFlash; }
        }

        public string WindowTitle
        {
            get { return new AssemblyVersionInfo().AssemblyProduct; }
        }

        public ICommand ShowSettingsCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command.
                if (this.showSettingsCommand == null)
                    this.showSettingsCommand = new RelayCommand(() => this.ShowSettings());

                return this.showSettingsCommand;
            }
        }

        private void ShowSettings()
        {
            this.MessengerInstance.Send(new ManageVehiclesRequestMessage(DialogService.WindowKind.Settings));
        }

        #endregion

        public ICommand ShowHelpSupportCommand
        {
            get
            {
                if (this.showHelpSupportCommand == null)
                    this.showHelpSupportCommand = new RelayCommand(() => this.ShowHelpSupport());

                return this.showHelpSupportCommand;
            }
        }

        private void ShowHelpSupport()
        {
            this.MessengerInstance.Send(new ManageVehiclesRequestMessage(DialogService.WindowKind.HelpSupport));
        }
    }
}
