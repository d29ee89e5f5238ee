/// <summary>
/// Used in event.
/// </summary>
internal sealed class PidHolder
{
    /// <summary>
    /// Holds its default until SetPid runs; GetPid then returns whichever value was set last.
    /// </summary>
    private MidaRo.Business.Data.Logging.BasePID _pid;

    public MidaRo.Business.Data.Logging.BasePID GetPid() { return _pid; }

    public void SetPid(MidaRo.Business.Data.Logging.BasePID value) { this._pid = value; }
}
