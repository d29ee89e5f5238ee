/*
 * Stages reported to IWriteFirmwareListener.ReportWriteStatus, which unlike reads include erasing
 * and uploading.
 */
namespace MidaRo.OBDServices.Tasks;

public enum WriteFirmwareStatus
{
	EnablePrivilegedSession,
	UnlockECU,
	WriteSBL,
	EraseFirmware,
	UploadData,
	ReturnToDefaultSession,
	ResetECU
}
