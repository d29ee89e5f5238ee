using System.Globalization;

/// <summary>
/// Stand-in for the program's decoder of hidden strings (GetString in 003, ale in 007). It decodes
/// nothing and holds no text: each string is returned as its id in decimal digits, so the commands,
/// replies and messages built from hidden strings are plain numbers here (see README).
/// </summary>
public static class StringTable
{
    public static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }

    public static string ale(int id)
    {
        return GetString(id);
    }
}
