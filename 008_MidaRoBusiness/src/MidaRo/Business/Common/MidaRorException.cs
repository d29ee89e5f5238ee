/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace MidaRo.Business.Common
{
    public class MidaRorException : Exception
    {
        public MidaRorException(string message)
            : base(message)
        {
        }
    }
}
