/*
 * Classification returned by IFirmwareOriginDetector.DetectOrigin for firmware found on an ECU.
 */
namespace MidaRo.OBDServices.Tasks;

public enum FirmwareOrigin
{
	Stock,
	StockUnsupported,
	Other,
	MidaRor,
	MidaRorOld
}
