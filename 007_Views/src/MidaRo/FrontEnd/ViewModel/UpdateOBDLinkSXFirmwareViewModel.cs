/*
 * Runs a firmware upload to an OBDLink SX interface inside a progress window. DoWorkAsync creates
 * an OBDLinkSXFirmwareUpdateManager and passes this object to it as its logger, then runs
 * UploadFirmware on a thread-pool task. Log lines become the Status text, and progress events
 * drive the bar. Progress starts indeterminate and switches to a percentage on the first progress
 * event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MidaRo.Business.Common;
using MidaRo.FrontEnd.Common;
using MidaRo.Infrastructure;
using MidaRo.VehicleInterfaceWrappers;
using MidaRo.VehicleInterfaceWrappers.ELM327;

namespace MidaRo.FrontEnd.ViewModel
{
    public class UpdateOBDLinkSXFirmwareViewModel : ProgressViewModel, ILogger
    {
        private readonly OBDLinkSXInterfaceDescription interfaceDescription;
        private readonly IUIContext uiContext;

        private bool timeReset = false;

        public UpdateOBDLinkSXFirmwareViewModel(IVehicleInterfaceDescription interfaceDescription, IUIContext uiContext)
        {
            // Any description that is not an OBDLinkSXInterfaceDescription, not only null, raises
            // ArgumentNullException.
            if (!(interfaceDescription is OBDLinkSXInterfaceDescription desc))
                throw new ArgumentNullException(nameof(interfaceDescription));

            if (uiContext == null)
                throw new ArgumentNullException(nameof(uiContext));

            this.interfaceDescription = desc;
            this.uiContext = uiContext;

            Title = Localization.Updates.Menu_UpdateOBDLinkSXFirmware;
            Status = Localization.Updates.UpdateFirmware_Msg_CommunicatingWithModule;

            // The upload cannot be cancelled, and a TotalSteps of 100 matches the ProgressPercent
            // values that are assigned to CurStep.
            CanCancel = false;
            IndeterminateProgress = true;
            TotalSteps = 100;
        }

        public override async Task DoWorkAsync(CancellationToken cancellationToken)
        {
            var updateManager = new OBDLinkSXFirmwareUpdateManager(this.interfaceDescription, this);

            updateManager.UpdateProgress += UpdateManager_UpdateProgress;

            await Task.Run(updateManager.UploadFirmware);

            this.uiContext.ShowInformationMessage(Localization.Updates.UpdateFirmware_Msg_UpdateComplete);
        }

        private void UpdateManager_UpdateProgress(object sender, OBDLinkSXFirmwareUpdateManager.ProgressEventArgs e)
        {
            // On the first event only, the bar becomes determinate and the timer is reset, so the
            // remaining-time estimate starts from the first reported progress.
            if (!this.timeReset)
            {
                this.IndeterminateProgress = false;
                this.ResetTime();
                this.timeReset = true;
            }

            this.CurStep = e.ProgressPercent;
            this.UpdateTimeRemaining();
        }

        public void Log(string text)
        {
            this.Status = text;
        }
    }
}
