/*
 * Base window that keeps a maximized window inside the monitor's work area and enforces its
 * minimum size in device pixels. Once the native handle exists, a hook is added to the window's
 * message processing. On the size-limits message, the hook rewrites the MINMAXINFO structure from
 * the current monitor's bounds and DPI. The window chrome's resize border is zero while maximized
 * and 6 otherwise. Closing on Escape is off by default; derived windows turn it on by calling
 * AttachKeyHandler.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Views;

/// <summary>
/// Provides default positioning and sizing for the host window.
/// </summary>
public partial class RadWindowPos : System.Windows.Window
{
    readonly System.Windows.Interop.HwndSourceHook sourceHook;

    public RadWindowPos()
    {
        // The delegate is kept in a field so the window holds a reference to the hook for its
        // whole lifetime.
        sourceHook = WindowProc;

        base.SourceInitialized += Window_SourceInitialized;
        base.StateChanged += Window_StateChanged;
    }

    /// <summary>
    /// Each call subscribes the handler again, so call it once.
    /// </summary>
    protected void AttachKeyHandler()
    {
        base.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(Window_PreviewKeyDown);
    }

    private void Window_SourceInitialized(object? sender, EventArgs e)
    {
        Window window = sender as Window;

        if (window != null)
        {
            // Done on SourceInitialized because the native handle does not exist before that
            // event.
            HwndSource? hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);

            if (hwndSource != null)
            {
                hwndSource.AddHook(sourceHook);
            }
        }
    }

    private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        const int WmGetMinMaxInfo = 36;

        if (msg == WmGetMinMaxInfo)
        {
            AdjustMaximizedSize(hwnd, lParam, (int)base.MinWidth, (int)base.MinHeight);
            // Marking the message handled stops default processing, so the limits written into
            // lParam are the ones that take effect.
            handled = true;
        }

        return IntPtr.Zero;
    }

    private void Window_StateChanged(object? sender, EventArgs e)
    {
        var windowChrome = WindowChrome.GetWindowChrome(this);
        if (windowChrome != null)
        {
            // While maximized the edges offer no resize area; in other states the border is 6
            // units thick.
            windowChrome.ResizeBorderThickness = WindowState == WindowState.Maximized
                ? new Thickness(0)
                : new Thickness(6);
        }
    }

    /// <summary>
    /// Reads the MINMAXINFO at lParam, fills it from the monitor MonitorFromWindow returns for the
    /// window, and writes it back. If no monitor is returned, the structure is written back
    /// unchanged.
    /// </summary>
    private static void AdjustMaximizedSize(IntPtr hwnd, IntPtr lParam, int minWidth, int minHeight)
    {
        MinMaxInfo minMaxInfo = (MinMaxInfo?)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(MinMaxInfo)) ??
                                                  throw new InvalidOperationException();

        IntPtr monitor = MonitorFromWindow(hwnd, 2);
        
        if (monitor != IntPtr.Zero)
        {
            MonitorInfo monitorInfo = new();
            GetMonitorInfo(monitor, monitorInfo);
            NativeRect workArea = monitorInfo.WorkBounds;
            NativeRect monitorArea = monitorInfo.MonitorBounds;
            
            // Must multiply by dpiScale
            double dpiScale = GetDpiScale(monitor);

            // The values passed for MaxPosition are the work area's offset from the monitor's
            // origin. For example, a work area starting 40 pixels below the monitor top gives 0
            // and 40.
            minMaxInfo.MaxPosition.fro(workArea.Left - monitorArea.Left);
            minMaxInfo.MaxPosition.frq(workArea.Top - monitorArea.Top);
            minMaxInfo.MaxSize.fro(workArea.Right - workArea.Left);
            // The truncated DPI scale is added to the height value: 1 extra at a scale of 1.0 or
            // 1.5, and 2 at 2.0.
            minMaxInfo.MaxSize.frq((workArea.Bottom - workArea.Top) + (int)dpiScale);
            // Minimum sizes are WPF units converted to device pixels. With a MinWidth of 800 at
            // 144 DPI (scale 1.5), the value is 1200.
            minMaxInfo.MinTrackSize.fro((int)(minWidth * dpiScale));
            minMaxInfo.MinTrackSize.frq((int)(minHeight * dpiScale));
        }

        System.Runtime.InteropServices.Marshal.StructureToPtr(minMaxInfo, lParam, true);
    }

    /// <summary>
    /// Returns the monitor's horizontal DPI divided by 96; for example, 144 gives 1.5. It falls
    /// back to 1 when shcore.dll is missing or the call returns nonzero; dpiY is ignored.
    /// </summary>
    private static double GetDpiScale(IntPtr monitor)
    {
        try
        {
            uint dpiX, dpiY;
        
            if (GetDpiForMonitor(monitor, dje_zSFEDAYBA_ejd.dje_zM2BQYJY8_ejd, out dpiX, out dpiY) == 0)
            {
                return dpiX / 96d;
            }
        }
        catch (DllNotFoundException)
        {
            return 1d;
        }

        return 1d;
    }

    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            base.Close();
        }
    }

    [global::System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    public static extern bool GetMonitorInfo(IntPtr hMonitor, MonitorInfo monitorInfo);

    [global::System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

    [global::System.Runtime.InteropServices.DllImport("shcore.dll", SetLastError = true)]
    private static extern int GetDpiForMonitor(IntPtr hMonitor, dje_zSFEDAYBA_ejd dpiType,
        out uint dpiX, out uint dpiY);

    [global::System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int x, int y, int cx, int cy,
        uint flags);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public sealed class MonitorInfo
    {
        /// <summary>
        /// Holds the marshalled size of the structure; GetMonitorInfo requires this size field to
        /// be filled in before the call.
        /// </summary>
        public int ByteSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MonitorInfo));
        public NativeRect MonitorBounds;
        public NativeRect WorkBounds;
        public int Flags;
    }

    public struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public static readonly NativeRect Empty;

        public NativeRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }


        public NativeRect(NativeRect source) : this(source.Left, source.Top,
            source.Right, source.Bottom)
        {
        }

        public int GetWidth()
        {
            return Math.Abs(Right - Left);
        }

        public int GetHeight()
        {
            return Bottom - Top;
        }

        public bool IsEmpty()
        {
            // Treated as empty when it has no area, that is, a zero or inverted extent in either
            // direction.
            return Left >= Right || Top >= Bottom;
        }

        public override string ToString()
        {
            // Empty gets its own fixed text; any other value is formatted from its four edges.
            if (this == Empty)
            {
                return StringLookup.xi(-225740820);
            }

            return $"{StringLookup.xi(-225740861)}{Left}{StringLookup.xi(-225740844)}{Top}{StringLookup.xi(-225741788)}{Right}{StringLookup.xi(-225741766)}{Bottom}{StringLookup.xi(-225741815)}";
        }

        public override bool Equals(object? obj)
        {
            NativeRect other;
            
            if (obj is NativeRect obj2)
            {
                other = obj2;
            }
            else
            {
                return false;
            }

            return this == other;
        }

        public override int GetHashCode()
        {
            // Sum of the four edges. Equal rectangles hash alike, but different ones can collide,
            // such as (0,0,1,2) and (1,0,0,2).
            return Left.GetHashCode() + Top.GetHashCode() +
                   Right.GetHashCode() + Bottom.GetHashCode();
        }

        public static bool operator ==(NativeRect rectL, NativeRect rectR)
        {
            return rectL.Left == rectR.Left && rectL.Top == rectR.Top &&
                   rectL.Right == rectR.Right && rectL.Bottom == rectR.Bottom;
        }

        public static bool operator !=(NativeRect recL, NativeRect rect)
        {
            return !(recL == rect);
        }
    }
    
    /// <summary>
    /// Sequential layout keeps this field order for PtrToStructure and StructureToPtr, matching the
    /// native MINMAXINFO the message passes in lParam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MinMaxInfo
    {
        public PermissionsReporter.Utility.POINT Reserved;
        public PermissionsReporter.Utility.POINT MaxSize;
        public PermissionsReporter.Utility.POINT MaxPosition;
        public PermissionsReporter.Utility.POINT MinTrackSize;
        public PermissionsReporter.Utility.POINT MaxTrackSize;
    }
}
