/*
 * Converts an int byte count to kilobytes, megabytes or gigabytes as a float, dividing by powers
 * of 1024.
 */
namespace MidaRo.Infrastructure;

// ReSharper disable once InconsistentNaming
public static class FileSizeExtensions
{
    public static float ToKilobytes(this int fileSizeBytes)
    {
        // Float division keeps fractions, so 1536 bytes gives 1.5.
        return fileSizeBytes / 1024.0f;
    }

    public static float ToMegabytes(this int fileSizeBytes)
    {
        return fileSizeBytes / 1048576.0f;
    }

    public static float ToGigabytes(this int fileSizeBytes)
    {
        return fileSizeBytes / 1073741824.0f;
    }
}
