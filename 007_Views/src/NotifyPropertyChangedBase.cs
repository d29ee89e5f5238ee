using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// Basic class for implementing <see cref="INotifyPropertyChanged"/>.
/// </summary>
internal class NotifyPropertyChangedBase : INotifyPropertyChanged
{
    /// <summary>
    /// The event which implementes <see cref="PropertyChanged"/>.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Notifies listeners of <see cref="PropertyChanged"/> event about a change of property of this instance.
    /// </summary>
    /// <param name="propertyName">Name of property whose value changed.</param>
    protected void RaisePropertyChanged([CallerMemberName] String propertyName = null)
    {
        // The delegate is copied to a local so a handler removed between the null check and the
        // call cannot cause a null invocation.
        PropertyChangedEventHandler handlers = this.PropertyChanged;
        if (handlers != null)
        {
            handlers(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
