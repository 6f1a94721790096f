/*
 * Stores a window's position and size when it closes and restores them when it next opens, keyed
 * by the window type's GUID. Setting the attached Save property to true on a Window creates an
 * instance that hooks two events. SourceInitialized restores the placement, since a native handle
 * then exists. Closing reads and stores the placement, then removes both handlers.
 */
using PermissionsReporter.Utility;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;

namespace Views;

public sealed class WindowPlacementSaver(System.Windows.Window? win)
{
    private const int SwHide = 0;
    private const int SwShowNormal = 1;
    private const int SwShowMinimized = 2;

    public static readonly DependencyProperty SaveProperty =
        DependencyProperty.RegisterAttached("Save", typeof(bool), typeof(WindowPlacementSaver), new FrameworkPropertyMetadata(OnSaveChanged));


    public static void SetSave(DependencyObject element, bool value)
    {
        element.SetValue(SaveProperty, value);
    }


    private static void OnSaveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var window = d as Window;
        // Setting Save to false, or setting it on a non-Window, attaches nothing. It does not undo
        // an earlier attachment either.
        if (window is null || (bool)e.NewValue == false)
        {
            return;
        }

        var ws = new WindowPlacementSaver(window);
        ws.Attach();
    }


    [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")][SuppressUnmanagedCodeSecurity]
    private static extern bool SetWindowPlacement(nint hWnd, [In] ref Windowplacement placement);


    protected void RestorePlacement()
    {
        // Any failure other than running out of memory is swallowed, so a bad saved placement just
        // leaves the default placement.
        try
        {
            if (win is not null)
            {
                var plc = AppSettings.GetWindowPlacement(win.GetType().GUID.ToString());
                if (plc is not null)
                {
                    Windowplacement p = plc.Value;
                    // The native call needs length set to the struct size. Flags are cleared, and
                    // a saved minimized state becomes normal so the window never opens minimized.
                    p.length = Marshal.SizeOf(p);
                    p.flags = 0;
                    p.showCmd = (p.showCmd == SwShowMinimized) ? SwShowNormal : p.showCmd;

                    // docs: https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setwindowplacement
                    SetWindowPlacement(new WindowInteropHelper(win).Handle, ref p);
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }
    }


    [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")][SuppressUnmanagedCodeSecurity]
    private static extern bool GetWindowPlacement(nint hWnd, out Windowplacement placement);



    protected void SavePlacement()
    {
        if (win is null)
        {
            return;
        }

        // docs: https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-getwindowplacement
        GetWindowPlacement(new WindowInteropHelper(win).Handle, out var p);
        // A hidden window's placement is not stored, so the last visible placement is kept.
        if (p.showCmd != SwHide)
        {
            AppSettings.SetWindowPlacement(win.GetType().GUID.ToString(), p);
        }
    }


    private void Attach()
    {
        if (win is null)
        {
            return;
        }

        win.Closing += OnClosing;
        win.SourceInitialized += OnSourceInitialized;
    }


    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        RestorePlacement();
    }


    private void OnClosing(object? sender, CancelEventArgs e)
    {
        try
        {
            SavePlacement();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { }

        if (win is not null)
        {
            // Unhooking both events and dropping the window reference ends this instance's work
            // after its single save.
            win.Closing -= OnClosing;
            win.SourceInitialized -= OnSourceInitialized;
            win = null;
        }
    }
}
