/*
 * Builds a payload-free GetICID request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetICIDCommand : DeviceCommand
	{
		public GetICIDCommand() : base(CommandCode.GetICID, "Get IC ID")
		{
		}
	}
}
