/*
 * Security access subfunctions: odd values request a seed, and the next even value sends its key.
 */
namespace MidaRo.OBDServices.Services;

public enum Service27Subfunction : byte
{
	RequestSeed = 1,
	SendKey = 2,
	RequestSeedLevel2 = 3,
	SendKeyLevel2 = 4
}
