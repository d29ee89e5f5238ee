namespace ZenraTo.Commands
{
	/// <summary>
	/// Defines values for short (OK/NACK) responses.
	/// </summary>
	enum AckNack : byte
	{
		/// <summary>
		/// A response byte is masked with Mask and compared with AckValue or NackValue.
		/// </summary>
		Mask = 0xC0,
		AckValue = 0x40,
		NackValue = 0x80,
	}
}
