using MidaRo.FrontEnd.ViewModel;

/// <summary>Asks the main window to open the new-preset dialog for the dashboard's gauge grid.</summary>
internal sealed class NewPresetMessage
{
    private readonly PIDGaugeGridViewModel pidGrid;

    public NewPresetMessage(PIDGaugeGridViewModel pidGrid)
    {
        this.pidGrid = pidGrid;
    }

    public PIDGaugeGridViewModel GetPidGrid()
    {
        return pidGrid;
    }
}
