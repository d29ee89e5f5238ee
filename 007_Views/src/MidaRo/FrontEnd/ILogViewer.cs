namespace MidaRo.FrontEnd
{
    /// <summary>
    /// The log viewer screen's view model: the main window activates it when its tab is shown
    /// (it reloads the log list) and deactivates it when the tab is left.
    /// </summary>
    internal interface ILogViewer : IActivatable
    {
    }
}
