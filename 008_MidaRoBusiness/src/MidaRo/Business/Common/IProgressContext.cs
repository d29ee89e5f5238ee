namespace MidaRo.Business.Common
{
    /// <summary>
    /// A long job's progress display, as work on another thread ends it.
    /// </summary>
    public interface IProgressContext
    {
        void Finish();

        void Cancel();
    }
}
