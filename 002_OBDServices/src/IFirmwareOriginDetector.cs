/*
 * Contract that classifies the firmware reached through a vehicle interface as a FirmwareOrigin.
 */
using MidaRo.OBDServices.Tasks;
using MidaRo.VehicleInterfaceWrappers;

internal interface IFirmwareOriginDetector
{
	FirmwareOrigin DetectOrigin(IVehicleInterface vehicleInterface, GetOriginDefinition definition);
}
