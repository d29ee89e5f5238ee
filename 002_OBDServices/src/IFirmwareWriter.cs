/*
 * Contract for writing firmware through a vehicle interface while reporting to an
 * IWriteFirmwareListener.
 */
using MidaRo.OBDServices.Tasks;
using MidaRo.VehicleInterfaceWrappers;

internal interface IFirmwareWriter
{
	void WriteFirmware(IVehicleInterface vehicleInterface, WriteFirmwareDefinition definition, IWriteFirmwareListener listener);
}
