using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using PermissionsReporter.Utility;

namespace FolderTree
{
    /// <summary>
    /// Restores a window's placement once its handle exists and saves it on close, keyed by the
    /// window type's GUID.
    /// </summary>
    public sealed class WindowPlacementSaver
    {
        private const int ShowCmdHide = 0;
        private const int ShowCmdNormal = 1;
        private const int ShowCmdMinimized = 2;

        private Window m_Window;

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref Windowplacement lpwndpl);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool GetWindowPlacement(IntPtr hWnd, out Windowplacement lpwndpl);


        public WindowPlacementSaver(Window window)
        {
            m_Window = window;
        }

        /// <summary>
        /// Attached property to save and restore the window position and size.
        /// </summary>
        public static readonly DependencyProperty SaveProperty =
            DependencyProperty.RegisterAttached("Save", typeof(bool), typeof(WindowPlacementSaver),
                new FrameworkPropertyMetadata(OnSavePropertyChanged));

        /// <summary>
        /// Sets the value of the SaveProperty attached property on a window.
        /// </summary>
        public static void SetSave(DependencyObject obj, bool value)
        {
            obj.SetValue(SaveProperty, value);
        }

        /// <summary>
        /// Handles changes to the SaveProperty.
        /// </summary>
        /// <param name="d">Window object the property has been set on</param>
        /// <param name="e">PropertyChangedEvent arguments</param>
        private static void OnSavePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = d as Window;

            // Only setting Save to true on a Window does anything; false or a non-window is
            // ignored and no saver is detached.
            if (window == null || !(bool)e.NewValue)
                return;

            // The saver is kept alive only by the window's event handlers until the window closes.
            WindowPlacementSaver saver = new WindowPlacementSaver(window);
            saver.AttachEvents();
        }

        protected void RestoreWindowPlacement()
        {
            try
            {
                if (m_Window == null)
                    return;

                // Load window placement details for previous application session from application settings.
                // Note - if window was closed on a monitor that is now disconnected from the computer,
                //        SetWindowPlacement will place the window onto a visible monitor.

                var settings = ImportPathSettings.ReadWindowPlacement(m_Window.GetType().GUID.ToString());

                if (!settings.HasValue)
                    return;

                var placement = settings.Value;

                // The stored length and flags are overwritten so the structure always matches the
                // current native layout.
                placement.length = Marshal.SizeOf<Windowplacement>();
                placement.flags = 0;
                // A window saved minimized reopens in the normal state.
                placement.showCmd = (placement.showCmd == ShowCmdMinimized ? ShowCmdNormal : placement.showCmd);

                var handle = new WindowInteropHelper(m_Window).Handle;

                SetWindowPlacement(handle, ref placement);
            }
            catch (Exception ex)
            {
                // Any restore failure except out-of-memory is ignored and the window keeps its
                // default position.
                if (ex is System.OutOfMemoryException)
                    throw;
            }
        }

        protected void SaveWindowPlacement()
        {
            if (m_Window == null)
                return;

            var handle = new WindowInteropHelper(m_Window).Handle;

            // Retrieve current window placement details from window
            GetWindowPlacement(handle, out var placement);

            // Save window placement details to application settings.
            if (placement.showCmd != ShowCmdHide)
            {
                ImportPathSettings.WriteWindowPlacement(m_Window.GetType().GUID.ToString(), placement);
            }
        }

        private void AttachEvents()
        {
            if (m_Window == null)
                return;

            m_Window.Closing += OnWindowClosing;
            // Placement is restored in SourceInitialized because the window handle does not exist
            // before it.
            m_Window.SourceInitialized += OnSourceInitialized;
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            RestoreWindowPlacement();
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                SaveWindowPlacement();
            }
            catch (Exception ex)
            {
                if (ex is System.OutOfMemoryException)
                    throw;
            }

            // Remove event handlers to stop leaks and stop the app domain holding onto a reference to this class.
            if (m_Window != null)
            {
                m_Window.Closing -= OnWindowClosing;
                m_Window.SourceInitialized -= OnSourceInitialized;
                m_Window = null;
            }
        }
    }
}
