/*
 * Code-behind for a window-chrome resource dictionary. When a window loads, it asks the Desktop
 * Window Manager for rounded corners and sets the caption text and border colours from the Telerik
 * Windows 11 palette's foreground and accent colours. The caption buttons close, maximize or
 * restore, or minimize the window that templates the clicked button. Each handler runs inside
 * LanguageUtils.IgnoreErrors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using PermissionsReporter.Utility;
using PermissionsReporter.Utility.Extensions;
using PermissionsReporter.Core.Utility;

namespace Views;

public sealed partial class WindowChromeDictionary : ResourceDictionary
{
    public WindowChromeDictionary()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// With PreserveSig false, a failing HRESULT is thrown as an exception rather than returned.
    /// ApplyWindowColors does not catch it itself.
    /// </summary>
    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, ref int pvAttribute, int cbAttribute);

    public static void ApplyWindowColors(Window window)
    {
        if (window is null)
        {
            return;
        }

        // For the corner-preference attribute, 2 asks for rounded corners (DWMWCP_ROUND).
        var cornerPreference = 2;
        // Each value is passed by reference with a size of 4 bytes, the size of an int.
        var accentColor = Telerik.Windows.Controls.Windows11Palette.Palette.AccentColor.ToByte();
        var foregroundColor = Telerik.Windows.Controls.Windows11Palette.Palette.PrimaryForegroundColor.ToByte();

        // EnsureHandle creates the native window handle if it does not exist yet, so the
        // attributes can be set before the window is shown.
        var hWnd = new WindowInteropHelper(window).EnsureHandle();
        DwmSetWindowAttribute(hWnd, DwmWindowAttribute.DwmwaWindowCornerPreference, ref cornerPreference, Marshal.SizeOf(typeof(int)));
        DwmSetWindowAttribute(hWnd, DwmWindowAttribute.DwmwaTextColor, ref foregroundColor, Marshal.SizeOf(typeof(int)));
        DwmSetWindowAttribute(hWnd, DwmWindowAttribute.DwmwaBorderColor, ref accentColor, Marshal.SizeOf(typeof(int)));
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        LanguageUtils.IgnoreErrors(() =>
        {
            // A sender that is not a Window becomes null and is ignored by the early return.
            ApplyWindowColors(sender as Window);
        });
    }

    private void Button_Close_Click(object sender, RoutedEventArgs e)
    {
        LanguageUtils.IgnoreErrors(() =>
        {
            (((FrameworkElement)sender).TemplatedParent as Window)!.Close();
        });
    }

    private void Button_Maximize_Click(object sender, RoutedEventArgs e)
    {
        LanguageUtils.IgnoreErrors(() =>
        {
            var window = ((FrameworkElement)sender).TemplatedParent as Window;
            // Any state other than Normal, including Minimized, switches the window to Normal;
            // only a Normal window is maximized.
            window!.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        });
    }

    private void Button_Minimize_Click(object sender, RoutedEventArgs e)
    {
        LanguageUtils.IgnoreErrors(() =>
        {
            (((FrameworkElement)sender).TemplatedParent as Window)!.WindowState = WindowState.Minimized;
        });
    }
}
