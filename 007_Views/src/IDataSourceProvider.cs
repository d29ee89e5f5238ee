/// <summary>
/// Contract for an object that hands out an IStateStore as its source.
/// </summary>
internal interface IDataSourceProvider
{
    IStateStore GetSource();
}
