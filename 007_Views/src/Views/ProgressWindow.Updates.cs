using System;
using System.Timers;
using System.Windows;

namespace Views
{
    public sealed partial class ProgressWindow
    {
        private Timer stopper;

        /// <summary>
        /// Started once an action's final message shows: after a short while it finishes the
        /// dialog, unless it has closed already (a failed action cancels it).
        /// </summary>
        public Timer Stopper
        {
            get
            {
                if (this.stopper == null)
                {
                    this.stopper = new Timer(1500) { AutoReset = false };
                    this.stopper.Elapsed += (s, e) => this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.IsVisible && !this.DialogResult.HasValue)
                            this.Finish(null);
                    }));
                }
                return this.stopper;
            }
        }

        // The UI-thread halves of the public update methods.

        /// <summary>
        /// The time remaining is estimated from the time since the first update of this run.
        /// </summary>
        private void UpdateProgress(object state, int currentPhase, int totalPhases)
        {
            this.ProgressIndicator.Maximum = totalPhases;
            this.ProgressIndicator.Value = currentPhase;
            this.ProgressDetailText.Text = currentPhase + " / " + totalPhases;
            if (this.lastUpdate == DateTime.MinValue || currentPhase <= 0)
            {
                this.lastUpdate = DateTime.Now;
                return;
            }
            var elapsed = DateTime.Now - this.lastUpdate;
            this.TimeRemainingText.Text = FormatTimeRemaining(TimeSpan.FromTicks(elapsed.Ticks * Math.Max(0, totalPhases - currentPhase) / currentPhase));
        }

        private void UpdateStatus(object state, string statusText)
        {
            this.StatusText.Text = statusText;
        }

        private void UpdateTitle(object state, string titleText)
        {
            this.TitleText.Text = titleText;
        }

        private void UpdateTimeRemaining(object state, TimeSpan timeRemaining)
        {
            this.TimeRemainingText.Text = FormatTimeRemaining(timeRemaining);
        }

        private void UpdateBatteryVoltage(object state, float batteryVoltage)
        {
            this.VoltageText.Text = batteryVoltage.ToString("0.0") + " V";
        }

        private void SetDefiniteProgress(object state, bool value)
        {
            this.ApplyDefiniteProgress(value);
        }

        private void SetCanCancel(object state, bool value)
        {
            this.CancelButton.IsEnabled = value;
        }
    }
}
