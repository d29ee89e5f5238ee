/// <summary>
/// Contract for turning one byte array into a transformed byte array.
/// </summary>
internal interface IBlockTransform
{
	byte[] Transform(byte[] data);
}
