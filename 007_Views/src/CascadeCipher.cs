using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MidaRo.FrontEnd.ViewModel;


/// <summary>
/// SaveLogEventArgs.
/// </summary>
internal sealed class SaveLogEventArgs : EventArgs
{
    /// <summary>
    /// ViewModel.
    /// </summary>
    private SaveLogViewModel _viewModel;

    /// <summary>
    /// Gets ViewModel.
    /// </summary>
    public SaveLogViewModel GetViewModel() { return _viewModel; }

    /// <summary>
    /// Sets ViewModel.
    /// </summary>
    public void SetViewModel(SaveLogViewModel value) { this._viewModel = value; }
}

/// <summary>
/// Growable byte buffer whose bytes pass through a transform when read and written.
/// </summary>
internal sealed partial class ByteBuffer : IDisposable, IByteReader
{
    /// <summary>
    /// Stored bytes.
    /// </summary>
    private List<byte> _bytes = new List<byte>();

    public ByteBuffer()
        : base()
    { }

    /// <summary>
    /// Gets the length of the buffer.
    /// </summary>
    public Int32 Length { get { return _bytes.Count; } }

    /// <summary>
    /// Clears the buffer.
    /// </summary>
    public void Clear()
    {
        _bytes.Clear();
    }

    /// <summary>
    /// Creates a new empty buffer.
    /// </summary>
    public IByteReader CreateNew()
    {
        return new ByteBuffer();
    }

    /// <summary>
    /// Disposes the resources.
    /// </summary>
    public void Dispose()
    {
        Clear();
        // After Dispose every member that touches the list throws NullReferenceException.
        _bytes = null;
    }

    /// <summary>
    /// Reads the byte at the given index.
    /// </summary>
    public void TryReadByte(Int32 index, out Byte result)
    {
        // The stored byte is decoded with its own index, so a byte must be read at the same index
        // it was written to.
        result = ReadTransform(_bytes[index], index);
    }

    /// <summary>
    /// Writes a byte at the given index, filling any gap with zeros.
    /// </summary>
    public void WriteByte(Int32 index, ref Byte input)
    {
        // A negative index passes this test and throws in the list indexer.
        if (_bytes.Count > index)
        {
            _bytes[index] = WriteTransform(input, index);
        }
        else if (_bytes.Count == index)
        {
            _bytes.Add(WriteTransform(input, _bytes.Count));
        }
        else
        {
            // Gap bytes are written as transformed zeros at their own positions. For example, with
            // 2 bytes stored and index 5, positions 2, 3 and 4 get WriteTransform(0, i) and the
            // input goes to 5.
            while (_bytes.Count < index)
            {
                _bytes.Add(WriteTransform(0, _bytes.Count));
            }
            _bytes.Add(WriteTransform(input, _bytes.Count));
        }
    }
}

/// <summary>
/// TableData2DHolder.
/// </summary>
internal sealed class TableDataHolder
{
    public TableDataHolder(MidaRo.Business.Data.Tunes.TableData2D tableData)
    {
        _tableData = tableData;
    }

    /// <summary>
    /// Table.
    /// </summary>
    private readonly MidaRo.Business.Data.Tunes.TableData2D _tableData;

    /// <summary>
    /// Gets table.
    /// </summary>
    public MidaRo.Business.Data.Tunes.TableData2D TableData { get { return _tableData; } }
}

internal sealed class Int32Value : du
{
    /// <summary>
    /// Better acccess to set or get the Int value.
    /// </summary>
    private Int32 _value;

    /// <summary>
    /// Gets the value.
    /// </summary>
    public Int32 GetValue() { return _value; }

    /// <summary>
    /// Sets the value.
    /// </summary>
    public void SetValue(Int32 value) { this._value = value; }

    /// <summary>
    /// Takes over the value of another 32-bit integer instance.
    /// </summary>
    /// <returns>This instance.</returns>
    public override l ReadFrom(l from)
    {
        // Only VT.INT32 is accepted. Other types throw after nb has already been updated.
        this.nb(from.cjo());
        switch (from.nb())
        {
            case VT.INT32:
                SetValue(((Int32Value)from).GetValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    /// <summary>
    /// Creates a deep copy of this instance, changes will not be reected in the new instance.
    /// </summary>
    public override l Clone()
    {
        Int32Value ret = new Int32Value();
        ret.SetValue(this._value);
        ret.nb(this.cjo());
        return ret;
    }
}

internal sealed partial class CascadeCipher : SymmetricAlgorithm
{
    private readonly SymmetricAlgorithm[] _algorithms;

    private readonly Int32 _inputBlockSize;

    /// <summary>
    /// Creates instance.
    /// </summary>
    public CascadeCipher(params SymmetricAlgorithm[] algorithms)
    {
        // The array is copied so sorting does not reorder the caller's array. The algorithm
        // objects themselves are shared and are changed below. At least one algorithm is required,
        // or indexing the last element throws.
        algorithms = (SymmetricAlgorithm[])algorithms.Clone();
        // sort them according to block sizes, from smaller to bigger ones
        Array.Sort(algorithms, (a, b) => a.BlockSize.CompareTo(b.BlockSize));
        // Array.Sort is not stable, so algorithms with equal block sizes may end up in any order.
        _algorithms = algorithms;
        int keySize = 0;
        foreach (var algorithm in algorithms)
        {
            // The key size is the sum of the parts. For example, 128-bit and 256-bit ciphers give
            // a 384-bit, 48-byte key.
            keySize += algorithm.KeySize;
            algorithm.Mode = CipherMode.ECB;
            algorithm.Padding = PaddingMode.None;
        }
        // The advertised block size is the largest one, while GetBlockSize returns the smallest.
        // For example, with 64 and 128 these are 128 and 64.
        BlockSizeValue = algorithms[algorithms.Length - 1].BlockSize;
        LegalBlockSizesValue = new[] { new KeySizes(BlockSizeValue, BlockSizeValue, 0), };
        KeySizeValue = keySize;
        LegalKeySizesValue = new[] { new KeySizes(keySize, keySize, 0), };
        _inputBlockSize = algorithms[0].BlockSize;
        Mode = CipherMode.ECB;
        Padding = PaddingMode.None;
    }

    /// <summary>
    /// Gets the smallest BlockSize.
    /// </summary>
    public Int32 GetBlockSize() { return _inputBlockSize; }

    public override Byte[] IV
    {
        get { return base.IV; }
        // The value is cloned so later edits to the caller's array have no effect. The base getter
        // calls GenerateIV when no IV is set, so reading IV first throws NotSupportedException.
        set { IVValue = (Byte[])value.Clone(); }
    }

    /// <summary>
    /// Creates a decryptor object with the specified Key and initialization vector (IV).
    /// </summary>
    public override ICryptoTransform CreateDecryptor(Byte[] key, Byte[] iv)
    {
        return CreateTransform(key, iv, false);
    }

    /// <summary>
    /// Creates an encryptor object with the specified Key and initialization vector (IV).
    /// </summary>
    public override ICryptoTransform CreateEncryptor(Byte[] key, Byte[] iv)
    {
        return CreateTransform(key, iv, true);
    }

    /// <summary>
    /// Checks the key and IV sizes and creates the transform.
    /// </summary>
    private ICryptoTransform CreateTransform(Byte[] key, Byte[] iv, Boolean encrypt)
    {
        // The key must be exactly KeySize bits long, and the IV exactly the smallest block size,
        // for example 8 bytes for a 64-bit block.
        if (key.Length * 8 != KeySize)
            throw new ArgumentException(StringTable.ale(-1919775796), StringTable.ale(-1919775772));
        if (iv.Length * 8 != GetBlockSize())
            throw new ArgumentException(StringTable.ale(-1919775761), StringTable.ale(-1919775866));

        return new CascadeTransform(_algorithms, key, iv, encrypt);
    }

    /// <summary>
    /// Not supported; the IV must be set explicitly.
    /// </summary>
    public override void GenerateIV()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported; the key must be set explicitly.
    /// </summary>
    public override void GenerateKey()
    {
        // The base Key getter calls this when no key is set, so reading Key before assigning it
        // throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Inner class which performs the transformations.
    /// </summary>
    private sealed partial class CascadeTransform : IDisposable, ICryptoTransform
    {
        private readonly Byte[] _key;

        private readonly Byte[] _iv;

        private readonly SymmetricAlgorithm[] _algorithms;

        /// <summary>
        /// This field is not readonly because Dispose resets it to null.
        /// </summary>
        private ICryptoTransform[] _transforms;

        private readonly Boolean _encrypting;

        private readonly Int32 _inputBlockSize;

        public CascadeTransform(
            SymmetricAlgorithm[] algorithms,
            Byte[] key,
            Byte[] iv,
            Boolean encrypt)
        {
            _key = key;
            _iv = iv;
            _algorithms = algorithms;
            _encrypting = encrypt;
            // This is the largest block size in bytes, for example 128 bits gives 16. It differs
            // from the IV length, which uses the smallest block.
            _inputBlockSize = algorithms[algorithms.Length - 1].BlockSize / 8;
        }

        /// <summary>
        /// The number of input bytes that will be processed at a time.
        /// </summary>
        public Int32 InputBlockSize
        {
            get { return _inputBlockSize; }
        }

        /// <summary>
        /// The number of bytes that will be output at a time.
        /// </summary>
        public Int32 OutputBlockSize
        {
            get { return _inputBlockSize; }
        }

        /// <summary>
        /// Gets a value indicating whether multiple blocks can be transformed.
        /// </summary>
        public Boolean CanTransformMultipleBlocks
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the current transform can be reused.
        /// </summary>
        public Boolean CanReuseTransform
        {
            get { return true; }
        }

        /// <summary>
        /// Releases the inner transforms.
        /// </summary>
        public void Dispose()
        {
            // Resetting to null makes a second Dispose do nothing.
            if (_transforms != null)
            {
                foreach (var a in _transforms)
                {
                    if (a != null)
                        a.Dispose();
                }
                _transforms = null;
            }
        }

        /// <summary>
        /// Transforms the specified region of the input byte array and returns
        /// an output byte array containing the result.
        /// </summary>
        public Byte[] TransformFinalBlock(Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount)
        {
            // The output has the same length as the input. No padding is added or removed.
            var ret = new Byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, ret, 0);
            return ret;
        }

        /// <summary>
        /// Transforms the specified region of the specified
        /// byte array and copies the resulting transform to the specified
        /// region of the output byte array.
        /// </summary>
        public Int32 TransformBlock(Byte[] inputBuffer, Int32 inputOffset, Int32 inputCount, Byte[] outputBuffer, Int32 outputOffset)
        {
            // The input is copied first and then transformed in place in outputBuffer, so
            // inputBuffer stays unchanged unless both are the same array.
            Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
            CreateTransforms();
            if (_encrypting)
            {
                EncryptType(outputBuffer, outputOffset, inputCount);
            }
            else
            {
                DecryptType(outputBuffer, outputOffset, inputCount);
            }
            return inputCount;
        }
    }
}
