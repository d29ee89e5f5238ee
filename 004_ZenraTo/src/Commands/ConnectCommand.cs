/*
 * Builds a payload-free Connect request that serializes as three bytes.
 */
namespace ZenraTo.Commands
{
	class ConnectCommand : DeviceCommand
	{
		public ConnectCommand() : base(CommandCode.Connect, "Connect")
		{
		}
	}
}
