/*
 * Shows the wait cursor for the scope's lifetime: construction saves the current override cursor
 * and sets Wait, and Dispose restores the saved cursor.
 */
using System;
using System.Windows.Input;

public sealed class WaitCursorScope : IDisposable
{
    private readonly Cursor _previousCursor;

    public WaitCursorScope()
    {
        _previousCursor = Mouse.OverrideCursor;
        Mouse.OverrideCursor = Cursors.Wait;
    }

    public void Dispose()
    {
        Mouse.OverrideCursor = _previousCursor;
        GC.SuppressFinalize(this);
    }
}
