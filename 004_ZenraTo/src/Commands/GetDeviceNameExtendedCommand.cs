/*
 * Builds a payload-free GetDeviceNameEx request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetDeviceNameExtendedCommand : DeviceCommand
	{
		public GetDeviceNameExtendedCommand() : base(CommandCode.GetDeviceNameEx, "Get Extended Device Name")
		{
		}
	}
}
