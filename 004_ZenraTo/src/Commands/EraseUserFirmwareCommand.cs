/*
 * Builds a payload-free EraseUserFirmware request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class EraseUserFirmwareCommand : DeviceCommand
	{
		public EraseUserFirmwareCommand() : base(CommandCode.EraseUserFirmware, "Erase User Firmware")
		{
		}
	}
}
