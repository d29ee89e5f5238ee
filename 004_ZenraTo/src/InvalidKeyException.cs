/*
 * Exception carrying, besides its message, the Int128 key involved, set only by its constructor.
 */
using Cyreza.CyrezaLib;

namespace ZenraTo
{
    public class InvalidKeyException : System.Exception
    {
        public Int128 Key { get; private set; }

        public InvalidKeyException(string message, Int128 key) : base(message)
        {
            Key = key;
        }
    }
}
