/*
 * Builds a payload-free GetOscInfo request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetOscInfoCommand : DeviceCommand
	{
		public GetOscInfoCommand() : base(CommandCode.GetOscInfo, "Get Osc Info")
		{
		}
	}
}
