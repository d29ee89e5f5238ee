namespace MidaRo.FrontEnd
{
    /// <summary>
    /// The log viewer screen's view model.
    /// </summary>
    internal interface ILogViewer
    {
    }
}
