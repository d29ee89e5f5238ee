/// <summary>
/// Contract for block-wise byte transforms that report block size and padding.
/// </summary>
internal interface IBlockTransform
{
    int GetBlockSize();

    int GetPadding();

    int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
}
