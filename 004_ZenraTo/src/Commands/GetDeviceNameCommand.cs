/*
 * Builds a payload-free GetDeviceName request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetDeviceNameCommand : DeviceCommand
	{
		public GetDeviceNameCommand() : base(CommandCode.GetDeviceName, "Get Device Name")
		{
		}
	}
}
