/*
 * Modal progress dialog that worker code drives through IProgressContext from any thread. The
 * Update, Set, Cancel and Finish methods post their work to the window's dispatcher with
 * BeginInvoke and return at once. The window closes only after Finish or Cancel sets DialogResult,
 * because OnClosing blocks any close without one. The Cancel button asks for confirmation and then
 * only raises the flag exposed through Canceled, which makes the later Finish report false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using MidaRo.Business.Common;
using System.Threading;



namespace Views
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public sealed partial class ProgressWindow : Window, IProgressContext
    {
        /// <summary>
        /// Set only by a confirmed Cancel click; Finish turns it into a DialogResult of false.
        /// </summary>
        private bool canceled;

        public bool Canceled
        {
            get
            {
                
                return canceled;
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, the same value ResetLastUpdate restores.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;

        public ProgressWindow()
        {
           
            this.InitializeComponent();
            // Must follow InitializeComponent, which creates ProgressIndicator. The window starts
            // in definite mode with its details panel shown.
            this.ApplyDefiniteProgress(true);
            
        }


        /// <summary>
        /// Reads the control directly instead of posting, so it must be called on the window's UI
        /// thread; ApplyDefiniteProgress likewise.
        /// </summary>
        public bool IsDefiniteProgress()
        {
            return !ProgressIndicator.IsIndeterminate;
        }

        public void ApplyDefiniteProgress(bool value)
        {
            ProgressIndicator.IsIndeterminate = !value;
            ProgressDetailsPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the window with a DialogResult of false, whatever the canceled flag holds.
        /// </summary>
        public void Cancel()
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(this.CancelCore),
                null);
        }

        public void UpdateProgress(
            int currentPhase,
            int totalPhases)
        {
            // The arguments are captured in the closure, so the UI thread sees the values as they
            // were at call time.
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.UpdateProgress(x, currentPhase, totalPhases)),
                null);
        }

        /// <summary>
        /// Hours lead, followed by minutes; otherwise minutes lead, followed by seconds; otherwise
        /// seconds stand alone. A count of 1 takes the singular unit. For example, 1 h 5 m 30 s
        /// gives "1 hour, 5 minutes", 2 m 1 s gives "2 minutes, 1 second", 45 s gives "45 seconds",
        /// and 1 h 0 m gives "1 hour, 0 minutes".
        /// </summary>
        private static String FormatTimeRemaining(TimeSpan t)
        {
            string timeRemaining;
            string sSeconds;

            string sHours = t.Hours + (t.Hours == 1 ? " hour" : " hours");
            bool fHours = t.Hours > 0;

            string sMinutes = t.Minutes + (t.Minutes == 1 ? " minute" : " minutes");
            bool fMinutes = t.Minutes > 0;

            sSeconds = t.Seconds + (t.Seconds == 1 ? " second" : " seconds");
            
            if (fHours)
            {
                timeRemaining = sHours + ", " + sMinutes;
            }
            else if (fMinutes)
            {
                timeRemaining = sMinutes + ", " + sSeconds;
            }
            else
            {
                timeRemaining = sSeconds;
            }

            return timeRemaining;
        }

        public void ResetLastUpdate()
        {
            lastUpdate = DateTime.MinValue;
        }

        
        public void UpdateStatus(string statusText)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.UpdateStatus(x, statusText)),
                null);
        }

        public void UpdateTitle(string titleText)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.UpdateTitle(x, titleText)),
                null);
        }
        public void UpdateTimeRemaining(TimeSpan timeRemaining)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.UpdateTimeRemaining(x, timeRemaining)),
                null);
        }

        public void UpdateBatteryVoltage(float batteryVoltage)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.UpdateBatteryVoltage(x, batteryVoltage)),
                null);
        }

        public void SetDefiniteProgress(bool value)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.SetDefiniteProgress(x, value)),
                null);
        }

        public void SetCanCancel(bool value)
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(x => this.SetCanCancel(x, value)), 
                null);
        }

        public void Finish()
        {
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new SendOrPostCallback(this.Finish),
                null);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // On Yes the dialog stays open. It only records the request and disables the button so
            // the question can't be asked twice.
            if (MessageBox.Show(
                    ResourceStrings.ale(-1919774012),
                    ResourceStrings.ale(-1919773959),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.canceled = true;
                this.CancelButton.IsEnabled = false;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Blocks closes started by the user, such as the title-bar button, until CancelCore or
            // Finish has set DialogResult.
            if (!this.DialogResult.HasValue)
            {
                e.Cancel = true;
            }
        }

        private void CancelCore(object state)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// A confirmed cancel makes the result false; otherwise it is true.
        /// </summary>
        private void Finish(object state)
        {
            this.DialogResult = !this.canceled;
            this.Close();
        }
    }
    }
