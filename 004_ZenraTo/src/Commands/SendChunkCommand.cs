using System;

namespace ZenraTo.Commands
{
	public class SendChunkCommand : DeviceCommand
	{
		/// <summary>
		/// A chunk is allowed 1000 ms to process, the longest of all the commands.
		/// </summary>
		public override int ProcessingTime { get { return CommandProcessingTime.SendChunk; } }

		/// <summary>
		/// Constructor for SendChunkCommand
		/// </summary>
		/// <param name="chunkNumber">The chunk number of the data.</param>
		/// <param name="data">the data contained in the chunk</param>
		public SendChunkCommand(int chunkNumber, byte[] data) : base(CommandCode.SendChunk)
		{
			Name = "Send Chunk";
			// The first 2 bytes hold the chunk number big-endian, and the data follows; chunk 300
			// becomes 01 2C.
			Data = new byte[data.Length + 2];
			// Only the low 16 bits of the chunk number are sent, so chunk numbers above 65535
			// wrap.
			Data[0] = (byte)(chunkNumber >> 8);
			Data[1] = (byte)(chunkNumber);
			data.CopyTo(Data, 2);
		}
	}
}
