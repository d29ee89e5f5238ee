namespace MidaRo.Infrastructure.Common;

/// <summary>
/// Keys of the localized texts; each name is an entry in Localization.resx.
/// </summary>
public enum RK
{
    VIN_NUMBER_IS_INVALID,
    RESPONSE_IS_INVALID,
}
