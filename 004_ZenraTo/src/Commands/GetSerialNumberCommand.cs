/*
 * Builds a payload-free GetSerialNumber request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetSerialNumberCommand : DeviceCommand
	{
		public GetSerialNumberCommand() : base(CommandCode.GetSerialNumber, "Get Serial Number")
		{
		}
	}
}
