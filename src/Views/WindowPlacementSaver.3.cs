/*
 * Adds an attached "Save" flag for WPF windows that makes a window remember its size, position and
 * show state. Setting the flag to true on a Window creates a saver instance, which restores the
 * stored placement once the native handle exists and saves the current placement when the window
 * closes. Placements are stored per window class, keyed by the class's type GUID. Windows that
 * start centred on screen also lose their minimize and maximize buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using PermissionsReporter;
using PermissionsReporter.Utility;

namespace Views
{
    public sealed class WindowPlacementSaver
    {
        /// <summary> save the position </summary>
        public static readonly DependencyProperty SaveOnCloseProperty = DependencyProperty.RegisterAttached("Save", typeof(bool), typeof(WindowPlacementSaver), new FrameworkPropertyMetadata(SaveWindowPositionSizeProperty_Changed));

        /// <summary> set position approach </summary>
        public static void SetSave(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(SaveOnCloseProperty, value);
        }
        /// <summary>
        /// Runs when the attached value changes. It does nothing for non-Window targets or a false
        /// value.
        /// </summary>
        private static void SaveWindowPositionSizeProperty_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var window = dependencyObject as Window;
            if (window == null || !(bool)e.NewValue)
            {
                return;
            }

            // The saver is not stored anywhere. The event handlers it subscribes keep it alive
            // until the window closes.
            var manager = new WindowPlacementSaver(window);
            manager.SetPositionSizeBehavior();
        }

        /// <summary> reference to the window </summary>
        private Window? window = null;
        /// <summary> restore position </summary>
        protected void RestorePlacement()
        {
            try
            {
                if (this.window == null)
                {
                    return;
                }
                // All windows of the same class share one saved placement, because the key is the
                // type GUID and not a per-instance value.
                Windowplacement? windowPlacement = PromptSettings.LoadWindowPlacement(this.window.GetType().GUID.ToString());

                if (windowPlacement.HasValue)
                {
                    // Set the stored values
                    var wndpl = windowPlacement.Value;
                    // SetWindowPlacement expects length to equal the structure size, so it is
                    // reset on every restore.
                    wndpl.length = Marshal.SizeOf<Windowplacement>();
                    wndpl.flags = 0;
                    // A window saved while minimized reopens in its normal state (showCmd 2
                    // becomes 1); every other state is kept as saved.
                    wndpl.showCmd = (wndpl.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : wndpl.showCmd);

                    // Set the placement & state of the window
                    SetWindowPlacement(new WindowInteropHelper(this.window).Handle, ref wndpl);
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Settings dont exist so lets just bail here
            }
        }
        /// <summary> save position </summary>
        protected void SavePlacement()
        {
            if (this.window == null)
            {
                return;
            }

            // Get the placement
            GetWindowPlacement(new WindowInteropHelper(this.window).Handle, out Windowplacement wndpl);

            // Save the placement & state of the window if the window is not empty
            if (wndpl.showCmd != 0)
            {
                // Runs only when showCmd is nonzero; a zero showCmd is treated as a placement that
                // was never filled, and nothing is stored.
                PromptSettings.SaveWindowPlacement(this.window.GetType().GUID.ToString(), wndpl);
            }
        }

        /// <summary> save position? </summary>
        private void SetPositionSizeBehavior()
        {
            if (this.window == null)
            {
                return;
            }
            // Restore needs a native handle, so it waits for SourceInitialized rather than running
            // in the constructor.
            this.window.Closing += Window_Closing;
            this.window.SourceInitialized += this.Window_SourceInitialized;
        }
        private void Window_SourceInitialized(object? sender, EventArgs e)
        {
            this.RestorePlacement();
        }
        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A failure while saving is swallowed so the window still closes.
                this.SavePlacement();
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Settings dont exist so lets just bail here
            }

            if (this.window != null)
            {
                // Unsubscribing drops the window's references to this saver, and clearing the
                // field makes any later call return early.
                this.window.Closing -= Window_Closing;
                this.window.SourceInitialized -= this.Window_SourceInitialized;
            }
            this.window = null;
        }

        /// <summary>Creates a manager that saves and restores the placement of a window</summary>
        /// <param name="window">the window to modify sizing</param>
        public WindowPlacementSaver(Window window)
        {
            this.window = window;

            // Only windows that start centred on screen have their buttons removed.
            if (window.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                // Remove the minimize and maximize buttons once the window handle exists.
                window.SourceInitialized += (a, e) =>
                {
                    var helper = new WindowInteropHelper(window);

                    int style = GetWindowLong(helper.Handle, GWL_STYLE);
                    // Clears the maximize and minimize style bits; for example, a style of
                    // 0x00CF0000 becomes 0x00CC0000. The previous style value returned by
                    // SetWindowLong is discarded.
                    _ = SetWindowLong(helper.Handle, GWL_STYLE, style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
                };
            }
        }

        /// <summary>
        /// GWL_STYLE is the index that reads and writes the window style, and the two WS_ values
        /// are its button bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        /// <summary>
        /// These are the showCmd values that restore uses to turn a minimized state into a normal
        /// one.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref Windowplacement lpwndpl);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out Windowplacement lpwndpl);
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
