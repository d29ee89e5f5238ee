using System;

namespace MidaRo.Business.Install
{
    /// <summary>
    /// A write failed after the ECU's firmware was erased: the ECU holds no whole firmware until a
    /// reflash succeeds.
    /// </summary>
    [Serializable]
    public class BrickedECUException : Exception
    {
        public BrickedECUException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
