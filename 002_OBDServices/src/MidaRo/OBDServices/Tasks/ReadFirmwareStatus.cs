/*
 * Stages reported to IReadFirmwareListener.ReportReadStatus while firmware is read.
 */
namespace MidaRo.OBDServices.Tasks;

public enum ReadFirmwareStatus
{
	EnablePrivilegedSession,
	UnlockECU,
	WriteSBL,
	DownloadData,
	ReturnToDefaultSession,
	ResetECU
}
