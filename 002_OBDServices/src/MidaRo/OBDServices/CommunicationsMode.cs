namespace MidaRo.OBDServices;

/// <summary>
/// Selects which diagnostic protocol variant is used.
/// </summary>
public enum CommunicationsMode
{
	MazdaGDS,
	MazdaGGDS,
	/// <summary>
	/// Standard OBD-II diagnostic services (ISO 15031-5 / SAE J1979).
	/// </summary>
	ISO15031
}
