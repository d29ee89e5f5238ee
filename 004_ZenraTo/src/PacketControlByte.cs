namespace ZenraTo
{
	/// <summary>
	/// Control characters used in serial communication
	/// </summary>
	static class PacketControlByte
	{
		/// <summary>
		/// These framing bytes must match the device protocol.
		/// </summary>
		public const byte STX = 0x55;
		public const byte ETX = 0x04;
		public const byte DLE = 0x05;
	}
}
