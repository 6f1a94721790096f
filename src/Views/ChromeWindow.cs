/*
 * Base window with custom chrome that other windows derive from. A WM_GETMINMAXINFO hook fits
 * maximized windows to the monitor's work area and scales the minimum size by the monitor DPI.
 * WindowChrome resize borders and caption height follow the window state and resize mode. Where
 * DWM accepts the corner-preference attribute, the native border is coloured by blending the
 * template's border brush over the window background, and this is redone on state changes,
 * activation, deactivation and theme changes. SourceInitialized installs the hook, tests DWM
 * support once, then applies both updates, so support must be known before any colour work runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using PermissionsReporter;

namespace Views
{
    [SuppressMessage("Performance", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
    public class ChromeWindow : Window
    {
        /// <summary>
        /// Message the system sends to ask a window for its size and position limits.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;

        /// <summary>
        /// Kept in a field so the one delegate instance given to HwndSource stays referenced by the
        /// window.
        /// </summary>
        private readonly HwndSourceHook _hwndSourceHook;
        /// <summary>
        /// Set once in OnSourceInitialized; while false, all border colour work and the theme
        /// subscription are skipped.
        /// </summary>
        private bool _isDarkTitleBarSupported;

        [DllImport("user32.dll", EntryPoint = "GetMonitorInfo", SetLastError = true)]
        public static extern bool GetMonitorInfo(nint hMonitor, MonitorInfo monitorInfo);

        [DllImport("user32.dll", EntryPoint = "MonitorFromWindow", SetLastError = true)]
        public static extern nint MonitorFromWindow(nint hwnd, int flags);

        [DllImport("shcore.dll", EntryPoint = "GetDpiForMonitor", SetLastError = true)]
        private static extern int GetDpiForMonitor(nint hMonitor, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
        public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(nint hwnd, DWMWINDOWATTRIBUTE attribute, ref int attributeValue, int attributeSize);

        public ChromeWindow()
        {
            // Every derived window takes the application's ChromeWindow style (MainWindowStyle.xaml),
            // which gives the template part Ids.WindowRoot; an implicit style would only reach
            // windows of exactly this type.
            SetResourceReference(StyleProperty, typeof(ChromeWindow));

            // Only WM_GETMINMAXINFO is handled; marking it handled keeps the default procedure
            // from overwriting the adjusted limits. MinWidth and MinHeight are truncated to whole
            // device-independent units here and scaled to pixels later.
            _hwndSourceHook = (nint hWnd, int msg, nint wp, nint lp, ref bool handled) =>
            {
                switch (msg)
                {
                    case WM_GETMINMAXINFO:
                        WmGetMinMaxInfo(hWnd, lp, (int)MinWidth, (int)MinHeight);
                        handled = true;
                        break;
                }
                return nint.Zero;
            };

            SourceInitialized += OnSourceInitialized;
            StateChanged += OnWindowStateChanged;
            Activated += OnWindowActive;
            Deactivated += OnWindowInactive;

            CommandBindings.Add(new CommandBinding(
                SystemCommands.CloseWindowCommand, SystemCommands_CloseWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.MaximizeWindowCommand, SystemCommands_MaximizeWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.RestoreWindowCommand, SystemCommands_RestoreWindow));
            CommandBindings.Add(new CommandBinding(
                SystemCommands.MinimizeWindowCommand, SystemCommands_MinimizeWindow));
        }

        /// <summary>
        /// Opt-in for derived windows; the preview event fires before child controls see the key,
        /// so Escape closes the window even when a child has focus.
        /// </summary>
        protected void RegisterEscapeToClose()
        {
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                    Close();
            };
        }

        private void OnSourceInitialized(object sender, EventArgs a)
        {
            // Hooking needs the native handle, which exists by SourceInitialized; the handler is
            // registered on this window, so sender is this window.
            if (sender is Window window)
                HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)
                   ?.AddHook(_hwndSourceHook);

            _isDarkTitleBarSupported = TryIsDarkTitleBarSupported();
            if (_isDarkTitleBarSupported)
            {
                ThemeSettings.Instance.ThemeChanged += CustomWindow_OnDarkThemeChange;
                // The theme subscription is only added when supported and is removed on close so
                // the shared ThemeSettings instance stops calling into a closed window.
                Closed += CustomWindow_Closed;
            }

            // Applies the initial border colour and chrome sizing, which later arrive only through
            // events.
            OnWindowStateChange();
            OnWindowStateChanged();
        }
        private void OnWindowStateChanged(object s, EventArgs a)
        {
            OnWindowStateChanged();
            OnWindowStateChange();
        }
        private void CustomWindow_OnDarkThemeChange(bool darkMode)
        {
            OnWindowStateChange();
        }

        /// <summary>
        /// Forces the template to load so Ids.WindowRoot can be found, and returns quietly when
        /// that part is not a Border with a solid border brush.
        /// </summary>
        private void OnWindowStateChange()
        {
            if (!_isDarkTitleBarSupported)
                return;

            ApplyTemplate();

            if (GetTemplateChild(Ids.WindowRoot) is not Border windowRootElement
                || windowRootElement.BorderBrush is not SolidColorBrush border)
                return;

            var borderColorValue = border.Color;
            // A non-solid or missing background blends against black.
            var backgroundValue = Background is SolidColorBrush background ? background.Color : Colors.Black;

            // The border brush's alpha is used as the blend weight, since the native border colour
            // is opaque. Example: border #80FF0000 over white gives a = 128/255, so R = 255, and G
            // = B = round(255 × 127/255) = 127.
            var a = borderColorValue.A / 255.0;

            var r = Compose(borderColorValue.R, backgroundValue.R,a);
            var g = Compose(borderColorValue.G, backgroundValue.G, a);
            var b = Compose(borderColorValue.B, backgroundValue.B, a);
            SetTitleBarColor(Color.FromRgb(r, g, b));
        }
        /// <summary>
        /// Adjusts the resize border and caption height for the current state; runs on every state
        /// change and once at source initialization.
        /// </summary>
        private void OnWindowStateChanged()
        {
            const double appShadowRadius = 6;

            if (WindowChrome.GetWindowChrome(this) is not WindowChrome chrome)
                return;

            // A chrome that comes from the style rather than a local value may be shared with
            // other windows or frozen, so a clone is set locally before being modified.
            if (ReadLocalValue(WindowChrome.WindowChromeProperty) == DependencyProperty.UnsetValue)
            {
                chrome = (WindowChrome)chrome.Clone();
                WindowChrome.SetWindowChrome(this, chrome);
            }

            // Maximized and non-resizable windows get no resize band; otherwise 6. The caption
            // height is then 34 or 28, so the caption keeps the same bottom edge either way.
            var windowPadding = WindowState == WindowState.Maximized ||
                (ResizeMode == ResizeMode.NoResize || ResizeMode == ResizeMode.CanMinimize) ?
                    0 : appShadowRadius;

            chrome.ResizeBorderThickness = new(windowPadding);
            chrome.CaptionHeight = 34 - windowPadding;
        }
        private bool TryIsDarkTitleBarSupported()
        {
            // EnsureHandle creates the native window if it does not exist yet.
            var windowHandle = new WindowInteropHelper(this).EnsureHandle();
            // Value 2 is written to the corner-preference attribute; a zero (S_OK) result is taken
            // as support, and the attribute stays applied as a side effect.
            var useDarkMode = 2;

            return DwmSetWindowAttribute(windowHandle,
              DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref useDarkMode, sizeof(int)) == 0;
        }

        private void SetTitleBarColor(Color color)
        {
            var clrref = ColorExtensions.ToRgbInt(color);
            var windowHandle = new WindowInteropHelper(this).EnsureHandle();

            // The DWM result is ignored, so a rejected colour leaves the border unchanged.
            DwmSetWindowAttribute(windowHandle, DWMWINDOWATTRIBUTE.DWMWA_BORDER_COLOR, ref clrref, sizeof(uint));
        }

        /// <summary>
        /// Reads the MINMAXINFO the system passed in lParam, adjusts it in place, and writes it
        /// back to the same buffer; a null read throws. If no monitor is found, the structure is
        /// written back unchanged.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam, int minWidth, int minHeight)
        {
            // MINMAXINFO structure
            var mmi = (MinMaxInfo)(Marshal.PtrToStructure(lParam, typeof(MinMaxInfo)) ?? throw new InvalidOperationException());

            // Get handle for nearest monitor to this window
            var hMonitor = MonitorFromWindow(hwnd, 2);

            if (hMonitor != IntPtr.Zero)
            {
                // Get monitor info
                var monitorInfo = new MonitorInfo();
                GetMonitorInfo(hMonitor, monitorInfo);

                // get monitor DPI scale
                var dpiScale = GetDpiScaleForMonitor(hMonitor);

                // expand min/max tracking size to match allowed area of monitor
                mmi.ptMaxPosition.SetX(monitorInfo.rcWork.left - monitorInfo.rcMonitor.left);
                // The maximized position is relative to the monitor's origin: a 40-pixel taskbar
                // on the left gives rcWork.left 40 and rcMonitor.left 0, so x is 40.
                mmi.ptMaxPosition.SetY(monitorInfo.rcWork.top - monitorInfo.rcMonitor.top);
                mmi.ptMaxSize.SetX(monitorInfo.rcWork.right - monitorInfo.rcWork.left);
                // The maximized height exceeds the work area by the truncated DPI scale, for
                // example 1 pixel at scale 1.5.
                mmi.ptMaxSize.SetY(monitorInfo.rcWork.bottom - monitorInfo.rcWork.top + (int)dpiScale);
                // Minimum sizes are converted from device-independent units to pixels: a MinWidth
                // of 800 at 144 DPI (scale 1.5) becomes 1200.
                mmi.ptMinTrackSize.SetX((int)(minWidth * dpiScale));
                mmi.ptMinTrackSize.SetY((int)(minHeight * dpiScale));
            }

            // Marshal the updated MINMAXINFO structure back to lParam
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Returns effective DPI divided by 96 (144 DPI gives 1.5), or 1 when the call fails or
        /// shcore.dll is absent.
        /// </summary>
        private static double GetDpiScaleForMonitor(IntPtr monitor)
        {
            try
            {
                var scaleResult = GetDpiForMonitor(monitor, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out var dpiX, out _);
                if (scaleResult == 0)
                    return dpiX / 96.0;
            }
            catch (DllNotFoundException)
            {
                // older OS version, ignore it
            }

            return 1;
        }

        /// <summary>
        /// Activation and deactivation both recompute the colour from whatever border brush the
        /// template shows at that moment.
        /// </summary>
        private void OnWindowActive(object sender, EventArgs e)
        {
            OnWindowStateChange();
        }

        private void OnWindowInactive(object sender, EventArgs e)
        {
            OnWindowStateChange();
        }

        /// <summary>
        /// These handlers back the four system commands bound in the constructor, so template
        /// caption buttons that raise them work.
        /// </summary>
        private void SystemCommands_CloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void SystemCommands_MaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void SystemCommands_RestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void SystemCommands_MinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CustomWindow_Closed(object sender, EventArgs e)
        {
            ThemeSettings.Instance.ThemeChanged -= CustomWindow_OnDarkThemeChange;
        }

        /// <summary>
        /// Alpha blend of two channels with the given weight: transparency 1 returns the first
        /// channel, 0 the second, rounded to the nearest byte.
        /// </summary>
        private static byte Compose(byte a, byte b, double transparency)
        {
            var value = a * transparency + b * (1.0 - transparency);
            return (byte)Math.Round(value);
        }

        /// <summary>
        /// Values are the native constants passed straight to the DWM and shcore calls.
        /// </summary>
        private enum MONITOR_DPI_TYPE
        {
            MDT_EFFECTIVE_DPI = 0
        }

        private enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33,
            DWMWA_BORDER_COLOR = 34
        }

        /// <summary>
        /// Four ints in left, top, right, bottom order, matching the native RECT layout inside
        /// MonitorInfo. Width is absolute but Height is not, and IsEmpty treats inverted rectangles
        /// as empty.
        /// </summary>
        [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public static readonly Rect Empty;

            public Rect(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public Rect(Rect Rectangle)
                : this(Rectangle.left, Rectangle.top, Rectangle.right, Rectangle.bottom)
            {
            }

            public int Height => bottom - top;
            public int Width => Math.Abs(right - left);

            public bool IsEmpty => left >= right || top >= bottom;

            public override string ToString()
            {
                if (this == Empty)
                    return "RECT {Empty}";
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            public override bool Equals(object? obj)
            {
                if (obj is not Rect rect)
                    return false;
                return this == rect;
            }

            /// <summary>
            /// Equal rectangles give equal hashes because the sum depends only on the four fields.
            /// </summary>
            public override int GetHashCode() => left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();

            public static bool operator ==(Rect Rectangle1, Rect Rectangle2)
            {
                return Rectangle1.left == Rectangle2.left
                        && Rectangle1.top == Rectangle2.top
                        && Rectangle1.right == Rectangle2.right
                        && Rectangle1.bottom == Rectangle2.bottom;
            }

            public static bool operator !=(Rect Rectangle1, Rect Rectangle2)
            {
                return !(Rectangle1 == Rectangle2);
            }
        }

        /// <summary>
        /// A sequential class passed to GetMonitorInfo; cbSize is filled with the marshalled size
        /// because the native call expects it set before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public sealed class MonitorInfo
        {
            public int cbSize = Marshal.SizeOf(typeof(MonitorInfo));
            public Rect rcMonitor;
            public Rect rcWork;
            public int dwFlags;
        }

        /// <summary>
        /// Field order matches the native MINMAXINFO layout that WmGetMinMaxInfo marshals from and
        /// back to lParam.
        /// </summary>
        public struct MinMaxInfo
        {
            public PermissionsReporter.Utility.POINT ptReserved;
            public PermissionsReporter.Utility.POINT ptMaxSize;
            public PermissionsReporter.Utility.POINT ptMaxPosition;
            public PermissionsReporter.Utility.POINT ptMinTrackSize;
            public PermissionsReporter.Utility.POINT ptMaxTrackSize;
        }
    }
}
