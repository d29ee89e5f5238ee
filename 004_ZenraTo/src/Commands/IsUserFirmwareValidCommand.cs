/*
 * Builds a payload-free IsUserFWValid request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class IsUserFirmwareValidCommand : DeviceCommand
	{
		public IsUserFirmwareValidCommand() : base(CommandCode.IsUserFWValid, "Is User Firmware Valid")
		{
		}
	}
}
