/*
 * Wraps one vehicle interface description for display, with an icon chosen by interface type and
 * the description's name. Equality and the hash code both come from the wrapped description. Two
 * wrappers of equal descriptions therefore count as the same item, which lets the list sync and
 * saved-selection lookup match fresh objects.
 */
using MidaRo.FrontEnd.Common;
using MidaRo.VehicleInterfaceWrappers;

namespace MidaRo.FrontEnd.Settings
{
    class VehicleInterfaceViewModel : BaseViewModel
    {
        public VehicleInterfaceViewModel(IVehicleInterfaceDescription vehicleInterfaceDescription)
        {
            this.VehicleInterfaceDescription = vehicleInterfaceDescription;
        }

        #region Properties

        public IVehicleInterfaceDescription VehicleInterfaceDescription { get; private set; }

        public string IconPath
        {
            get
            {
                // Only Bluetooth and WiFi have icons; any other type gives null.
                switch (VehicleInterfaceDescription.InterfaceType)
                {
                    case VehicleInterfaceType.Bluetooth:
                        return "/bluetooth_logo.ico";
                    case VehicleInterfaceType.WiFi:
                        return "/wifi_logo.ico";
                    default:
                        return null;
                }
            }
        }

        public string Name
        {
            get
            {
                return VehicleInterfaceDescription.Name;
            }
        }

        public bool LimitedFunctionality
        {
            get { return false; }
        }
        #endregion

        public override bool Equals(object obj)
        {
            // Non-wrapper objects fall back to reference equality through base.Equals.
            if (obj is VehicleInterfaceViewModel)
            {
                return VehicleInterfaceDescription.Equals(((VehicleInterfaceViewModel)obj).VehicleInterfaceDescription);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Kept consistent with Equals so equal wrappers hash alike.
            return VehicleInterfaceDescription.GetHashCode();
        }
    }
}
