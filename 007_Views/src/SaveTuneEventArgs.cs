using System;
using MidaRo.FrontEnd.TuneEditor;

/// <summary>
/// Event data passed when a tune is about to be saved.
/// </summary>
internal sealed class SaveTuneEventArgs : EventArgs
{
    /// <summary>
    /// The view model of the save dialog.
    /// </summary>
    public SaveTuneViewModel ViewModel { get; set; }

    /// <summary>
    /// Whether the user confirmed the save.
    /// </summary>
    public bool Confirmed { get; set; }
}
