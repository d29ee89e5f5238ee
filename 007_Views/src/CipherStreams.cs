/*
 * Wraps an input stream for decryption by building a key from the modulus bytes joined with
 * Base64-decoded bytes and pairing it with a fixed exponent.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal static class CipherStreams
{
    private static readonly ByteChunk PublicExponent = ByteChunk.ani(0x00010001UL);

    private static readonly es SharedState = new es();

    public static Stream DecryptStream(Stream stream, Byte[] modulus, String encodedPart)
    {
        var exp = Convert.FromBase64String(encodedPart);
        // The blob holds the modulus first, then the decoded bytes, so a 128-byte modulus plus 3
        // decoded bytes gives 131 bytes.
        var blob = new Byte[modulus.Length + exp.Length];
        Buffer.BlockCopy(modulus, 0, blob, 0, modulus.Length);
        Buffer.BlockCopy(exp, 0, blob, modulus.Length, exp.Length);
        var key = new ByteChunk(1, blob);
        var header = new BufferHeader(false, key, PublicExponent);
        var transform = new da(new ResourceScope(false, header, false));
        var decryptFile = new iu();
        decryptFile.bco(transform.GetPadding());
        return new n(new ge(stream, transform), decryptFile, SharedState, false);
    }
}
