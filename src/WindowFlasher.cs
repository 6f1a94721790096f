/*
 * Flashes a WPF window through the user32 FlashWindowEx call. It takes the window's native handle,
 * fills a settings struct with a flash count of three, and passes that struct by reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

public static partial class WindowFlasher
{
    [LibraryImport("user32.dll")]
    private static partial void FlashWindowEx(ref FlashInfo pwfi);

    public static void FlashWindow(Window window)
    {
        // The handle is zero if the window's native window has not been created yet.
        WindowInteropHelper wih = new(window);
        FlashInfo fInfo = new()
        {
            Size = (uint)Marshal.SizeOf<FlashInfo>(),
            WindowHandle = wih.Handle,
            Flags = 0x0000000E,
            FlashCount = 3,
            TimeoutMs = 0
        };
        FlashWindowEx(ref fInfo);
    }
    /// <summary>
    /// The fields are read in declaration order by the native call, and Size tells it the struct's
    /// byte count.
    /// </summary>
    private struct FlashInfo
    {
        public uint Size;
        public IntPtr WindowHandle;
        public uint Flags;
        public uint FlashCount;
        public uint TimeoutMs;
    }
}
