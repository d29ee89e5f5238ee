namespace ZenraTo.Commands
{
	/// <summary>
	/// Error codes returned in short form ack
	/// </summary>
	public enum ErrorCode : byte
	{
		/// <summary>
		/// These values must match the codes the device sends, so do not renumber them.
		/// </summary>
		None = 0x00,
		Crc = 0x01,
		PacketTooLong = 0x02,
		UnknownCommand = 0x10,
		CommandFormat = 0x11,
		DeviceNotInitialized = 0x20,
		DeviceAlreadyInitialized = 0x21,
		ValidFwNotPresent = 0x25,
		Locked = 0x2A,
		Sequence = 0x30,
		Configuration = 0x40,
		Authentication = 0x50,
		Decoding = 0x60,
		Protection = 0x70,
		Programming = 0x80,
		Verification = 0x90,
		DevCheckDevID = 0xA0,
		DevCheckHWRev = 0xA1,
		DevCheckSerialNumber = 0xA2,
		DevCheckBLVer = 0xA3,
		DevCheckFWVer = 0xA4,
		/// <summary>
		/// Set by the host, not sent by the device: the device reports no valid user firmware
		/// after an upload.
		/// </summary>
		ExecutableInvalid = 0xF0,
	}
}
