/*
 * Builds a payload-free GetMinFwVer request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetMinFirmwareVersionCommand : DeviceCommand
	{
		public GetMinFirmwareVersionCommand()
			: base(CommandCode.GetMinFwVer, "Get Minimum Firmware Version")
		{
		}
	}
}
