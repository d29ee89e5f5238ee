/*
 * Builds a payload-free GetHWRevision request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetHardwareRevisionCommand : DeviceCommand
	{
		public GetHardwareRevisionCommand() : base(CommandCode.GetHWRevision, "Get Hardware Revision")
		{
		}
	}
}
