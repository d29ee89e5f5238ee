namespace MidaRo.OBDServices;

/// <summary>
/// Selects which diagnostic protocol variant is used.
/// </summary>
public enum CommunicationsMode
{
	MazdaGDS,
	MazdaGGDS
}
