/*
 * Event data with an error and a bricked flag, read and written through method pairs, starting as
 * null and false.
 */
using System;

public sealed class FlashEventArgs : EventArgs
{
    private Exception _error;
    private bool _bricked;

    public Exception GetError()
    {
        return _error;
    }

    public void SetError(Exception error)
    {
        _error = error;
    }

    public bool GetBricked()
    {
        return _bricked;
    }

    public void SetBricked(bool bricked)
    {
        _bricked = bricked;
    }
}
