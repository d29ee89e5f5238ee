using System.Globalization;
using System.Resources;

namespace MidaRo.Infrastructure.Common;

/// <summary>
/// Looks up localized texts by key in the current UI culture, falling back to the neutral
/// (English) resources.
/// </summary>
public static class Localization
{
    private static readonly ResourceManager Resources =
        new ResourceManager("MidaRo.Infrastructure.Common.Localization", typeof(Localization).Assembly);

    public static string GetString(RK key)
    {
        return Resources.GetString(key.ToString(), CultureInfo.CurrentUICulture) ?? key.ToString();
    }
}
