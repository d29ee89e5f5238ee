/*
 * Callback a firmware read uses to ask whether to continue and to report stages.
 */
using MidaRo.OBDServices.Tasks;

internal interface IReadFirmwareListener
{
	bool CanContinueRead(int current, int total);

	void ReportReadStatus(ReadFirmwareStatus status);
}
