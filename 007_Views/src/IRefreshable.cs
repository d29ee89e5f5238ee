/// <summary>
/// Contract for objects that expose a parameterless Refresh method with no result.
/// </summary>
internal interface IRefreshable
{
    void Refresh();
}
