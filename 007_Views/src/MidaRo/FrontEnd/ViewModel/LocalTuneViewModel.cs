/*
 * Wraps one locally stored tune for display, with commands to edit, share, delete and flash it.
 * The constructor resolves the tune's platform code once to decide whether editing and sharing are
 * possible and which platform name to show. Editing and flashing are passed to the injected
 * IUIContext, while deleting removes the tune from the local database and sends a CloseMessage
 * carrying it. Whether flashing is possible is checked against the current vehicle and license
 * each time it is queried.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;

namespace MidaRo.FrontEnd.ViewModel
{
    class LocalTuneViewModel : ViewModelBase
    {
        private LocalTune tune;
        private IUIContext uiContext;
        private bool canEdit;
        private bool canShare;
        private string platform;
        private ICommand editCommand;
        private ICommand shareCommand;
        private ICommand deleteCommand;
        private ICommand flashCommand;

        public LocalTuneViewModel(LocalTune tune, IUIContext uiContext)
        {
            this.tune = tune;
            this.uiContext = uiContext;

            var platformDefinition = PlatformDefinition.GetByCodeOrLegacyCode(tune.Platform);

            // Editing needs an unlocked tune, a platform code that resolves to a known definition,
            // and a license whose installed platforms include it; an unknown code therefore
            // disables editing.
            canEdit = !tune.IsLocked
                && platformDefinition != null
                && License.Current.AllowedInstalledPlatforms.Contains(platformDefinition);
            
            canShare = !tune.IsLocked;
            // Falls back to the raw code when it cannot be resolved, so an unknown platform still
            // shows a name.
            platform = platformDefinition?.Name ?? tune.Platform;
        }

        public string Name
        {
            get { return tune.Name; }
        }

        public string Description
        {
            get { return tune.Description; }
        }

        public string Platform
        {
            get { return platform; }
        }

        public string ModelCode
        {
            get { return tune.ModelCode; }
        }

        public bool ShowModelCode
        {
            get { return License.Current.BuildType == BuildType.AIO; }
        }
        

        public string Version
        {
            // The two commas just before the decimal point each divide by 1000, so the number is
            // shown in millions with up to three decimals and a literal K: 2500000 gives "2.5K",
            // 1234567 gives "1.235K".
            get { return tune.Version.ToString("#,0,,.###K", System.Globalization.CultureInfo.InvariantCulture); }
        }

        public DateTime CreatedOn
        {
            get { return tune.CreatedOn; }
        }

        public DateTime LastModifiedOn
        {
            get { return tune.LastModifiedOn; }
        }

        public string Author
        {
            get { return tune.Author; }
        }

        public ICommand EditCommand
        {
            get
            {
                // Without the edit permission the property returns null, so the bound control gets
                // no command; with it, canEdit still decides whether the command can run.
                if (License.Current.CanEditTunes)
                {
                    if (editCommand == null)
                        editCommand = new RelayCommand(() => Edit(), () => canEdit);

                    return editCommand;
                }
                else return null;
            }
        }

        private void Edit()
        {
            uiContext.ShowTuneEditor(this.tune);
        }

        public ICommand ShareCommand
        {
            get
            {
                if (shareCommand == null)
                    shareCommand = new RelayCommand(() => Share(), () => canShare);

                return shareCommand;
            }
        }

        private void Share()
        {
            throw new MidaRorException("SharingEnabled=false");
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                    deleteCommand = new RelayCommand(()=> Delete());

                return deleteCommand;
            }
        }

        private void Delete()
        {
            if (this.uiContext.AskForConfirmation($"Are you sure that you want to delete the tune '{tune.Name}'?"))
            {
                // A new context is opened just for this removal and disposed once SaveChanges has
                // committed it.
                using (var context = new LocalDataContext())
                {
                    context.LocalTunes.Remove(tune);
                    context.SaveChanges();
                }

                var message = new CloseMessage();
                message.SetTune(tune);
                this.MessengerInstance.Send(message);
            }
            

        }

        public ICommand FlashCommand
        {
            get
            {
                if (flashCommand == null)
                    flashCommand = new RelayCommand(Flash, CanFlash);

                return flashCommand;
            }
        }

        /// <summary>
        /// RelayCommand calls this on each can-execute query, so it follows the current vehicle: no
        /// vehicle gives false, the tune's platform must match the vehicle's, and the license must
        /// allow flashing this VIN.
        /// </summary>
        private bool CanFlash()
        {
            var vehicle = VehicleManager.Instance.CurrentVehicle;
            if (vehicle == null)
                return false;

            var platformDefinition = PlatformDefinition.GetByCodeOrLegacyCode(this.tune.Platform);
            var canFlashToCurrentVehicle = platformDefinition == vehicle.PlatformDefinition;
            return canFlashToCurrentVehicle && License.Current.CanFlashVIN(vehicle.VIN);
        }

        private void Flash()
        {
            this.uiContext.ShowFlashWindow(this.tune.XmlTune);
        }


    }
}
