/*
 * Presents one tune database entry as bindable properties and three commands. Download fetches the
 * tune and stores it in the local database, Flash fetches it and opens the flash window, and Share
 * always throws. Both fetching paths go through DownloadTune, which runs the download on a
 * background task behind a modal progress window and throws if no data came back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Common;
using MidaRo.Business.Data;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Licensing;
using MidaRo.Business.Data.TuneDB;
using MidaRo.Business.Vehicles;
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.ViewModel
{
    class EasyFlashTuneViewModel : ViewModelBase
    {
        Tune tune;
        IUIContext uiContext;
        EasyFlashViewModel easyFlashViewModel;
        ICommand downloadCommand;
        ICommand shareCommand;
        ICommand flashCommand;

        public EasyFlashTuneViewModel(Tune tune, IUIContext uiContext, EasyFlashViewModel easyFlashViewModel)
        {
            this.tune = tune;
            this.uiContext = uiContext;
            this.easyFlashViewModel = easyFlashViewModel;
        }

        public string Name { get { return tune.Name; } }
        public string Description { get { return tune.Description; } }
        public string Author { get { return tune.Author; } }
        /// <summary>
        /// The "G" format with the invariant culture keeps the version text the same under any user
        /// locale.
        /// </summary>
        public string Version { get { return tune.Version.ToString("G", CultureInfo.InvariantCulture); } }

        public ICommand DownloadCommand
        {
            get
            {
                if (downloadCommand == null)
                {
                    // The command is created on first read and the same instance is returned
                    // afterwards.
                    downloadCommand = new RelayCommand(() => Download());
                }

                return downloadCommand;
            }
        }

        void Download()
        {
            // An unknown platform code shows an error, and nothing is downloaded or stored.
            PlatformDefinition platform = PlatformDefinition.GetByCodeOrLegacyCode(tune.Platform);
            if (platform != null)
            {
                // DownloadTune throws when the download fails, so nothing is added then. After
                // saving, the parent view model reloads its local tune list.
                LocalTune myTune = new LocalTune(DownloadTune());
                using (LocalDataContext dbContext = new LocalDataContext())
                {
                    dbContext.LocalTunes.Add(myTune);
                    dbContext.SaveChanges();
                }
                easyFlashViewModel.UpdateLocalTunes();
            }
            else
            {
                uiContext.ShowErrorMessage(Strings.eft_unsupported_platform);
            }
        }

        public ICommand ShareCommand
        {
            get
            {
                if (shareCommand == null)
                {
                    shareCommand = new RelayCommand(() => Share());
                }

                return shareCommand;
            }
        }

        void Share()
        {
            // The command never shares; it only raises a MidaRorException carrying the message.
            throw new MidaRorException(Strings.eft_share_message);
        }

        public ICommand FlashCommand
        {
            get
            {
                if (flashCommand == null)
                {
                    flashCommand = new RelayCommand(Flash, CanFlash);
                }

                return flashCommand;
            }
        }

        bool CanFlash()
        {
            // Flashing is allowed only when a current vehicle exists, its platform matches the
            // tune's platform found by code or legacy code, and the license permits flashing that
            // vehicle's VIN.
            if (VehicleManager.Instance.CurrentVehicle != null && 
                PlatformDefinition.GetByCodeOrLegacyCode(tune.Platform) == VehicleManager.Instance.CurrentVehicle.PlatformDefinition)
            {
                return License.Current.CanFlashVIN(VehicleManager.Instance.CurrentVehicle.VIN);
            }
            else
            {
                return false;
            }
        }

        void Flash()
        {
            byte[] tuneData = DownloadTune();
            // This local tune shadows the field and is parsed from the downloaded bytes held in
            // memory.
            XmlTune tune = new XmlTune();
            tune.LoadFromStream(new MemoryStream(tuneData));
            uiContext.ShowFlashWindow(tune);
        }

        byte[] DownloadTune()
        {
            // The window cannot be cancelled and shows indeterminate progress, because the
            // download reports no sizes.
            var progressWindow = new global::Views.ProgressWindow();
            progressWindow.Owner = Application.Current.MainWindow;
            progressWindow.SetCanCancel(false);
            progressWindow.SetDefiniteProgress(false);
            progressWindow.UpdateTitle(Strings.eft_downloading_title);
            progressWindow.UpdateStatus(Strings.eft_downloading_status);

            byte[] result = null;

            // The task is started before ShowDialog blocks this thread. It reports through the
            // window's IProgressContext: Finish on success, Cancel on any exception, which leaves
            // result null.
            Task.Run(async () =>
            {
                IProgressContext progressContext = progressWindow;
                try
                {
                    result = await TuneDBManager.DownloadTuneAsync(tune.Id);
                    progressContext.Finish();
                }
                catch
                {
                    progressContext.Cancel();
                }
            });

            progressWindow.ShowDialog();

            // result is read only after the dialog returns. A null value, from a failed download
            // or a null response, becomes a MidaRorException.
            if (result != null)
            {
                return result;
            }
            else
            {
                throw new MidaRorException(Strings.eft_downloading_failed);
            }
        }
    }
}
