/*
 * Sends the caller's startParameter bytes as the payload; a null startParameter sends no payload.
 */
namespace ZenraTo.Commands
{
	public class StartUserFwCommand : DeviceCommand
	{
		public StartUserFwCommand(byte[] startParameter)
			: base(CommandCode.StartUserFw)
		{
			Name = "Start User Firmware";
			Data = startParameter;
		}
	}
}
