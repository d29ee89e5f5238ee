/*
 * Callback that receives firmware write progress as current of total, plus stage changes.
 */
using MidaRo.OBDServices.Tasks;

internal interface IWriteFirmwareListener
{
	void ReportWriteProgress(int current, int total);

	void ReportWriteStatus(WriteFirmwareStatus status);
}
