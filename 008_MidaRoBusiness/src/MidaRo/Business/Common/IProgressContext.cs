namespace MidaRo.Business.Common
{
    /// <summary>
    /// A long job's progress display, as work on another thread ends it.
    /// </summary>
    public interface IProgressContext
    {
        void Finish();

        void Cancel();

        /// <summary>
        /// True once the user has confirmed a cancel; the work stops by itself.
        /// </summary>
        bool Canceled { get; }

        void UpdateStatus(string statusText);

        void UpdateProgress(int currentPhase, int totalPhases);

        void SetCanCancel(bool value);

        void UpdateTimeRemaining(System.TimeSpan timeRemaining);

        void UpdateBatteryVoltage(float batteryVoltage);

        void SetDefiniteProgress(bool value);
    }
}
