/*
 * Packs startIndex and then count as big-endian 16-bit values, so a startIndex of -1 becomes the
 * bytes FF FF.
 */
namespace ZenraTo.Commands
{
    public class GetVersionHistoryCommand : DeviceCommand
    {
        public GetVersionHistoryCommand(short startIndex, ushort count) : base(CommandCode.GetVersionHistory, "Get Version History")
        {
            Data = new byte[]
			{
				(byte)((ushort)startIndex >> 8), (byte)startIndex,
				(byte)(count>>8), (byte) count
			};
        }
    }
}
