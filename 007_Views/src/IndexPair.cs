/// <summary>
/// Mutable value type that pairs a row index with a column index.
/// </summary>
internal struct IndexPair
{
    public int Row;
    public int Column;
}
