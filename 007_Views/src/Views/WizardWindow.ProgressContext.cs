using System.Threading;
using MidaRo.Business.Common;

namespace Views
{
    public sealed partial class WizardWindow
    {
        /// <summary>
        /// The progress window as an action step's worker sees it: the IProgressContext calls go to
        /// the window (which queues them on its own thread); the final message shows as its status,
        /// and WaitForCloseAllowed blocks the worker until the window has closed.
        /// </summary>
        sealed partial class ProgressContext : IProgressContext
        {
            readonly ProgressWindow window;
            readonly ManualResetEventSlim closed = new ManualResetEventSlim();
            string titleText;

            public ProgressContext(ProgressWindow window)
            {
                this.window = window;
                innerContext = window;
                window.Dispatcher.Invoke(() =>
                {
                    owner = window.Owner as WizardWindow;
                    window.Closed += (s, e) => closed.Set();
                });
            }

            public string TitleText
            {
                get { return titleText; }
                set { titleText = value; window.UpdateTitle(value); }
            }

            public void SetFinalMessage(string message) => innerContext.UpdateStatus(message);

            public void WaitForCloseAllowed() => closed.Wait();

            public bool Canceled => innerContext.Canceled;

            public void Finish() => innerContext.Finish();

            public void Cancel() => innerContext.Cancel();

            public void UpdateStatus(string statusText) => innerContext.UpdateStatus(statusText);

            public void UpdateProgress(int currentPhase, int totalPhases) => innerContext.UpdateProgress(currentPhase, totalPhases);

            public void SetCanCancel(bool value) => innerContext.SetCanCancel(value);

            public void UpdateTimeRemaining(System.TimeSpan timeRemaining) => innerContext.UpdateTimeRemaining(timeRemaining);

            public void UpdateBatteryVoltage(float batteryVoltage) => innerContext.UpdateBatteryVoltage(batteryVoltage);

            public void SetDefiniteProgress(bool value) => innerContext.SetDefiniteProgress(value);
        }
    }
}
