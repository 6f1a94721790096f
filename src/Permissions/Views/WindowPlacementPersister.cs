using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using PermissionsReporter.Utility;

namespace Permissions.Views;

/// <summary>
/// One instance is created per window whose Save attached property becomes true; it restores
/// placement at SourceInitialized and saves it on Closing.
/// </summary>
public sealed class WindowPlacementPersister
{
    private Window? _window;

    public WindowPlacementPersister(Window window)
    {
        _window = window;
    }

    #region Save/restore window size, location and state support...
    /// <summary>
    /// Persistence Requires: Handle to window that we want to save/restore
    /// </summary>
    public static readonly DependencyProperty SaveProperty =
        DependencyProperty.RegisterAttached(@"Save", typeof(bool), typeof(WindowPlacementPersister),
            new FrameworkPropertyMetadata(SavePropertyChanged));

    /// <summary>
    /// Get/Set Save Attached Property for given element
    /// </summary>
    public static void SetSave(DependencyObject d, bool value)
    {
        d.SetValue(SaveProperty, value);
    }

    /// <summary>
    /// When Save Attached property is set to true, start Size/Location/State tracking
    /// </summary>
    private static void SavePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // First make sure dependency Object is a Window
        if (d is not Window window || !(bool)e.NewValue) return;
        var instance = new WindowPlacementPersister(window);
        instance.Start();
    }

    /// <summary>
    /// Start monitoring window parameters
    /// </summary>
    private void Start()
    {
        if (_window == null)
        {
            return;
        }

        _window.Closing += WindowClosing;
        _window.SourceInitialized += WindowSourceInitialized;
    }

    private void WindowSourceInitialized(object? sender, EventArgs e)
    {
        RestorePlacement();
    }

    private void WindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            // Save failures are swallowed so a placement error never blocks the window from
            // closing.
            SavePlacement();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // ignored
        }

        // Handlers are detached after the first save, so a close that is cancelled and retried
        // saves only once.
        if (_window is null) return;
        _window.Closing -= WindowClosing;
        _window.SourceInitialized -= WindowSourceInitialized;
        _window = null;
    }

    [DllImport("user32.dll")]
    [SuppressUnmanagedCodeSecurity]
    private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref Windowplacement lpwndpl);


    /// <summary>
    /// GetWindowPlacement (Pinvoke)
    /// </summary>
    [DllImport("user32.dll")]
    [SuppressUnmanagedCodeSecurity]
    private static extern bool GetWindowPlacement(IntPtr hWnd, out Windowplacement lpwndpl);

    /// <summary>
    /// Load window placement
    /// </summary>
    protected void RestorePlacement()
    {
        try
        {
            if (_window == null) return;

            // First check if we have value in persisted window placement
            var storedPlacement = DialogState.GetValue(_window.GetType().GUID.ToString());
            if (!storedPlacement.HasValue) return;
            var windowPlacement = storedPlacement.Value;
            // The structure length must be set to the struct size before SetWindowPlacement; flags
            // are cleared so no stored flag is reapplied.
            windowPlacement.length = Marshal.SizeOf(typeof(Windowplacement));
            windowPlacement.flags = 0;
            // A stored showCmd of 2 is replaced with 1, so the window never reopens minimized.
            windowPlacement.showCmd = windowPlacement.showCmd == 2
                ? 1
                : windowPlacement.showCmd;

            // Runs at SourceInitialized, when the window handle already exists.
            var hWnd = new WindowInteropHelper(_window).Handle;
            SetWindowPlacement(hWnd, ref windowPlacement);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // If loading fails (does not exists, parse error...) then do not restore placement
        }
    }

    /// <summary>
    /// Save Current window placement
    /// </summary>
    protected void SavePlacement()
    {
        if (_window is null) return;

        var hWnd = new WindowInteropHelper(_window).Handle;
        GetWindowPlacement(hWnd, out var windowPlacement);
        // A showCmd of 0 is not saved, which keeps an empty or failed read from overwriting a
        // stored placement.
        if (windowPlacement.showCmd != 0)
        {
            DialogState.SetValue(_window.GetType().GUID.ToString(), windowPlacement);
        }
    }
    #endregion
}
