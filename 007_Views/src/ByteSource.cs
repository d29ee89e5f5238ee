/// <summary>
/// Abstract source of bytes; each ReadByte call returns one byte.
/// </summary>
internal abstract class ByteSource
{
    public abstract byte ReadByte();
}
