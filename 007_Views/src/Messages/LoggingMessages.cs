using MidaRo.Business.Dashboard;
using MidaRo.Business.Data.Logging;

/// <summary>Hands a data log to the log viewer.</summary>
internal sealed class BaseDataLogMessage
{
    private readonly BaseDataLog dataLog;

    public BaseDataLogMessage(BaseDataLog dataLog)
    {
        this.dataLog = dataLog;
    }

    public BaseDataLog GetDataLog()
    {
        return dataLog;
    }
}

/// <summary>Asks the dashboard to open a saved preset.</summary>
internal sealed class PresetOpenRequestMessage
{
    public DashboardPreset Preset { get; set; }
}
