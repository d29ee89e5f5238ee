/// <summary>
/// The front end's name for the decoder of hidden strings; it is the same decoder as StringTable
/// (001), which decodes nothing (see README).
/// </summary>
internal static class ResourceStrings
{
    public static string ale(int id)
    {
        return StringTable.ale(id);
    }
}
