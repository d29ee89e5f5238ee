/*
 * Builds a payload-free IsDeviceInitialized request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class IsDeviceInitializedCommand : DeviceCommand
	{
		public IsDeviceInitializedCommand() : base(CommandCode.IsDeviceInitialized, "Is Device Initialized")
		{
		}
	}
}
