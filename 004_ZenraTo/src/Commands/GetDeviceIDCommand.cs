/*
 * Builds a payload-free GetDeviceID request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetDeviceIDCommand : DeviceCommand
	{
		public GetDeviceIDCommand() : base(CommandCode.GetDeviceID, "Get Device ID")
		{
		}
	}
}
