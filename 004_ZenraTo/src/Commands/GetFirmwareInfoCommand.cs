namespace ZenraTo.Commands
{
	/// <summary>
	/// GetFirmwareInfoCommand gets information about the device
	/// </summary>
	public class GetFirmwareInfoCommand : DeviceCommand
	{
		/// <summary>
		/// Sends no payload and takes the default processing time of 0.
		/// </summary>
		public GetFirmwareInfoCommand()
			: base(CommandCode.GetFwInfo, "Get Firmware Info")
		{
		}
	}
}
