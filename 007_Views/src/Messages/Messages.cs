using MidaRo.Business.Data.LocalData;

/// <summary>
/// Asks the main window to show one of its sections or dialogs (MainWindow2.NavigateToSection).
/// </summary>
internal sealed class ManageVehiclesRequestMessage
{
    public ManageVehiclesRequestMessage(DialogService.WindowKind module)
    {
        Module = module;
    }

    public DialogService.WindowKind Module { get; }
}

/// <summary>Closes the main window's drop-down.</summary>
internal sealed class CloseDropDownMessage
{
}

/// <summary>Opens the vehicle details editor.</summary>
internal sealed class EditVehicleDetailsMessage
{
}

/// <summary>Opens the window that e-mails the vehicle details.</summary>
internal sealed class EmailVehicleDetailsMessage
{
}

/// <summary>Opens the vehicle chooser.</summary>
internal sealed class ChangeVehicleRequestMessage
{
}

/// <summary>Closes the main window and starts the program again.</summary>
internal sealed class RestartMessage
{
}

/// <summary>Closes the main window, ending the program.</summary>
internal sealed class ExitMessage
{
}

/// <summary>Sent when a local tune is deleted: its editor closes and tune lists reload.</summary>
internal sealed class CloseMessage
{
    private LocalTune tune;

    public void SetTune(LocalTune value)
    {
        tune = value;
    }
}

/// <summary>Asks the window showing the settings to close.</summary>
internal sealed class CloseViewRequest
{
}

/// <summary>Closes the About window.</summary>
internal sealed class CloseAboutMessage
{
}

/// <summary>Sent when the current vehicle or its saved data changed.</summary>
internal sealed class VehicleChangedMessage
{
}

/// <summary>Sent when a dashboard preset was saved, so preset lists reload.</summary>
internal sealed class PresetSavedMessage
{
}

/// <summary>Sent when a local tune was saved.</summary>
internal sealed class TuneListChangedMessage
{
    public LocalTune LocalTune { get; set; }
}

/// <summary>
/// Sent when the "current car only" filter setting changed; the sender skips its own message.
/// </summary>
internal sealed class CarFilterChangedMessage
{
    public object Sender { get; set; }

    public object GetSender()
    {
        return Sender;
    }

    public void SetSender(object sender)
    {
        Sender = sender;
    }
}

/// <summary>Asks the main window to open the save dialog for a data log.</summary>
internal sealed class SaveLogMessage
{
    private readonly DataLog dataLog;

    public SaveLogMessage(DataLog dataLog)
    {
        this.dataLog = dataLog;
    }

    public DataLog GetDataLog()
    {
        return dataLog;
    }
}
