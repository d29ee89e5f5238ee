namespace ZenraTo.Commands
{
	public enum DeviceResetMode : byte
	{
		Normal = 0,		// restart device normally (reload code)
		StartUserFw = 1,	// start user firmware
		RemainInBootloader = 2  // do not restart user firmware
	}

	public class ResetCommand : DeviceCommand
	{
		public ResetCommand() : base(CommandCode.Reset, "Reset")
		{}

		/// <summary>
		/// The parameterless form sends no mode byte at all, which is different from sending Normal
		/// (0).
		/// </summary>
		public ResetCommand(DeviceResetMode mode) : this()
		{
			Data = new byte[] { (byte)mode };
		}
	}
}
