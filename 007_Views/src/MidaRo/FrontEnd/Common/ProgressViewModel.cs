using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using MidaRo.Infrastructure;

namespace MidaRo.FrontEnd.Common
{
    /// <summary>
    /// Holds step counts, status text and a time estimate; DoWorkAsync does nothing unless
    /// overridden.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the time at which the progress was started.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime { get; private set; }

        private string title;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.Set("Title", ref this.title, value);
            }
        }

        private string status = "Initializing...";
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.Set("Status", ref this.status, value);
            }
        }

        private bool indeterminateProgress = true;
        /// <summary>
        /// Gets or sets a value indicating whether [indeterminate progress].
        /// </summary>
        /// <value><c>true</c> if [indeterminate progress]; otherwise, <c>false</c>.</value>
        public bool IndeterminateProgress
        {
            get
            {
                return this.indeterminateProgress;
            }

            set
            {
                this.Set("IndeterminateProgress", ref this.indeterminateProgress, value);
            }
        }

        private bool canCancel;
        /// <summary>
        /// Gets or sets a value indicating whether this instance can cancel.
        /// </summary>
        /// <value><c>true</c> if this instance can cancel; otherwise, <c>false</c>.</value>
        public bool CanCancel
        {
            get
            {
                return this.canCancel;
            }

            set
            {
                this.Set("CanCancel", ref this.canCancel, value);
            }
        }

        private int curStep;
        /// <summary>
        /// Gets or sets the cur step.
        /// </summary>
        /// <value>The cur step.</value>
        public int CurStep
        {
            get
            {
                return this.curStep;
            }

            set
            {
                this.Set("CurStep", ref this.curStep, value);
                // FormattedPercentage is computed from both step counts, so each setter must also
                // raise its change.
                this.RaisePropertyChanged("FormattedPercentage");
            }
        }

        private int totalSteps;
        /// <summary>
        /// Gets or sets the total steps.
        /// </summary>
        /// <value>The total steps.</value>
        public int TotalSteps
        {
            get
            {
                return this.totalSteps;
            }

            set
            {
                this.Set("TotalSteps", ref this.totalSteps, value);
                this.RaisePropertyChanged("FormattedPercentage");
            }
        }

        /// <summary>
        /// Gets the percentage.
        /// </summary>
        /// <value>The percentage.</value>
        public string FormattedPercentage
        {
            get
            {
                // Example: 3 of 8 steps gives 0.375, shown as 37.5%. With TotalSteps 0 the double
                // division gives NaN or infinity instead of throwing.
                return (((double)this.curStep) / this.totalSteps).ToString("0.0%");
            }
        }

        private string formattedTimeRemaining = "--:--:--";
        /// <summary>
        /// Gets the estimated time remaining.
        /// </summary>
        /// <value>The estimated time remaining.</value>
        public string FormattedTimeRemaining
        {
            get
            {
                return this.formattedTimeRemaining;
            }

            set
            {
                this.Set("FormattedTimeRemaining", ref this.formattedTimeRemaining, value);
            }
        }

        /// <summary>
        /// The first call after construction or ResetTime starts the clock, so the estimate
        /// measures from that call.
        /// </summary>
        public void UpdateTimeRemaining()
        {
            if (this.StartTime == DateTime.MinValue)
            {
                this.StartTime = DateTime.Now;
            }

            double elapsedPercentage = ((double)this.CurStep) / this.TotalSteps;

            // At 0% no rate is known, so the text keeps its previous value. NaN from 0 of 0 steps
            // also fails this test.
            if (elapsedPercentage > 0)
            {
                TimeSpan elapsed = DateTime.Now - this.StartTime;
                // Assumes a constant rate: remaining = elapsed × (1 − p) / p. Example: 60 s
                // elapsed at 25% gives 60 × 0.75 / 0.25 = 180 s.
                TimeSpan timeLeft = TimeSpan.FromMilliseconds(elapsed.TotalMilliseconds * (1 - elapsedPercentage) / elapsedPercentage);

                this.FormattedTimeRemaining = timeLeft.ToFriendlyString();
            }
        }

        /// <summary>
        /// Resets the time.
        /// </summary>
        public void ResetTime()
        {
            // MinValue marks the clock as unstarted; the next UpdateTimeRemaining restarts it.
            this.StartTime = DateTime.MinValue;
        }

        /// <summary>
        /// Does the work async.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task</returns>
        public virtual Task DoWorkAsync(CancellationToken cancellationToken)
        {
            // Returns an already completed task so callers can await the base version.
            return Task.FromResult(0);
        }
    }
}
