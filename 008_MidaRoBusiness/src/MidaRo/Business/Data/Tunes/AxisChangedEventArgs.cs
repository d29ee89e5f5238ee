using System;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// Raised by a table when the values of one of its axes were changed.
    /// </summary>
    public class AxisChangedEventArgs : EventArgs
    {
    }
}
