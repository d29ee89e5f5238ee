namespace MidaRo.Business.Common
{
    /// <summary>
    /// How the local tunes are shown.
    /// </summary>
    public enum ListDisplayType
    {
        List,
        Grid
    }
}
