using System;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// Raised by a map when any of its values or axis points changed.
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
    }
}
