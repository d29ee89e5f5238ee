/*
 * Builds a payload-free GetInitDateTime request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetInitDateTimeCommand : DeviceCommand
	{
		public GetInitDateTimeCommand() : base(CommandCode.GetInitDateTime, "Get Init Date/Time")
		{
		}
	}
}
