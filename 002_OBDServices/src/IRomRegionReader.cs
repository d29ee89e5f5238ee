/*
 * Contract that reads ROM regions through a vehicle interface as a ReadFirmwareDefinition directs,
 * reporting to a read listener.
 */
using MidaRo.OBDServices;
using MidaRo.OBDServices.Tasks;
using MidaRo.VehicleInterfaceWrappers;

internal interface IRomRegionReader
{
	ROMRegionList ReadRomRegions(IVehicleInterface vehicleInterface, ReadFirmwareDefinition definition, IReadFirmwareListener listener);
}
