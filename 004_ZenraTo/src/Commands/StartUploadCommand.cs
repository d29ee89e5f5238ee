namespace ZenraTo.Commands
{
	public enum EncryptionMode : byte
	{
		Default = 1,
	}

	public class StartUploadCommand : DeviceCommand
	{
		public override int ProcessingTime { get { return CommandProcessingTime.StartUpload; } }

		/// <summary>
		/// Constructor for StartUploadCommand
		/// </summary>
		/// <param name="firmwareSize">Size of the firmware.</param>
		/// <param name="mode">The encryption mode.</param>
		public StartUploadCommand(int firmwareSize, EncryptionMode mode) : base(CommandCode.StartUpload)
		{
			Name = "Start Upload";
			// The size is sent as 3 bytes big-endian, so only the low 24 bits go out; 70000
			// becomes 01 11 70, followed by the mode byte.
			Data = new byte[]
			{
				(byte)(firmwareSize >> 16),
				(byte)(firmwareSize >> 8),
				(byte)(firmwareSize),
				(byte)mode,
			};
		}
	}
}
