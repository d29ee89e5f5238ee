/*
 * Builds a payload-free GetVersion request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetVersionCommand : DeviceCommand
	{
		public GetVersionCommand() : base(CommandCode.GetVersion, "Get Version")
		{
		}
	}
}
