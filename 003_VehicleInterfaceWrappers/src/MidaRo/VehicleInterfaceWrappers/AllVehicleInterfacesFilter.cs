namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// The filter of a screen that asks for none: every adapter the enumerators list is offered.
    /// </summary>
    public sealed class AllVehicleInterfacesFilter : IVehicleInterfaceEnumeratorFilter
    {
        public bool IsSuitableForFriendlyVehicleInterface(IVehicleInterfaceDescription description)
        {
            return true;
        }
    }
}
