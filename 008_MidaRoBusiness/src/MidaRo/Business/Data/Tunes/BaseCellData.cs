namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// One editable value of a tune's table.
    /// </summary>
    public abstract class BaseCellData
    {
    }
}
