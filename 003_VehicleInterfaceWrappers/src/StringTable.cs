using System.Globalization;

/// <summary>
/// Stand-in for the program's decoder of hidden strings. It decodes nothing and holds no text:
/// each string is returned as its id in decimal digits, so the commands and replies built from
/// hidden strings are plain numbers here (see README).
/// </summary>
internal static class StringTable
{
    public static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
