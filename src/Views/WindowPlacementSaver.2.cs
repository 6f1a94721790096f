/*
 * Remembers a window's position and size between runs through the Win32 placement calls. Setting
 * the attached Save property to true on a Window creates a saver that hooks two events.
 * SourceInitialized, raised once the window handle exists, restores the stored placement. Closing
 * reads the current placement, stores it, then unhooks both events and drops the window.
 * Placements are keyed by the window type's GUID string, so all windows of one class share one
 * entry, and failures other than OutOfMemoryException are swallowed, leaving the default
 * placement.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using PermissionsReporter.Utility;

namespace Views
{
	public sealed class WindowPlacementSaver
	{
		private global::System.Windows.Window window;

		public WindowPlacementSaver(global::System.Windows.Window window)
		{
			this.window = window;
		}

		public static readonly DependencyProperty SaveProperty = DependencyProperty.RegisterAttached("Save", typeof(bool), typeof(WindowPlacementSaver), new FrameworkPropertyMetadata(new PropertyChangedCallback(SaveChanged)));

		public static void SetSave(DependencyObject element, bool save)
		{
			element.SetValue(SaveProperty, save);
		}

		private static void SaveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
		{
			global::System.Windows.Window window = dependencyObject as global::System.Windows.Window;
			// Ignored on elements that are not a Window and when the value is set to false.
			if (window == null || !(bool)eventArgs.NewValue)
			{
				return;
			}
			// The saver is not stored anywhere; the window's event handlers keep it alive until
			// Closing unhooks them.
			WindowPlacementSaver windowPlacementSaver = new WindowPlacementSaver(window);
			windowPlacementSaver.Attach();
		}

		[DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
		[SuppressUnmanagedCodeSecurity]
		private static extern bool SetWindowPlacement([In] IntPtr hWnd, [In] ref Windowplacement lpwndpl);

		protected void RestorePlacement()
		{
			try
			{
				if (this.window != null)
				{
					global::System.Nullable<Windowplacement> nullable = SettingsStore2.GetWindowPlacement(this.window.GetType().GUID.ToString());
					if (nullable.HasValue)
					{
						Windowplacement windowplacement = nullable.Value;
						// length is reset to the structure's size, as the API requires, and flags
						// are cleared.
						windowplacement.length = Marshal.SizeOf(typeof(Windowplacement));
						windowplacement.flags = 0;
						// showCmd 2 (SW_SHOWMINIMIZED) becomes 1 (SW_SHOWNORMAL), so a window
						// closed while minimized reopens restored; other values, such as
						// maximized, are kept.
						windowplacement.showCmd = ((windowplacement.showCmd == 2) ? 1 : windowplacement.showCmd);
						WindowPlacementSaver.SetWindowPlacement(new WindowInteropHelper(this.window).Handle, ref windowplacement);
					}
				}
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
			}
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
		[SuppressUnmanagedCodeSecurity]
		private static extern bool GetWindowPlacement([In] IntPtr hWnd, out Windowplacement lpwndpl);

		protected void SavePlacement()
		{
			if (this.window == null)
			{
				return;
			}
			Windowplacement windowplacement;
			WindowPlacementSaver.GetWindowPlacement(new WindowInteropHelper(this.window).Handle, out windowplacement);
			// A showCmd of 0 (SW_HIDE) is not stored, so a hidden window does not overwrite the
			// last visible placement.
			if (windowplacement.showCmd != 0)
			{
				SettingsStore2.SetWindowPlacement(this.window.GetType().GUID.ToString(), windowplacement);
			}
		}

		private void Attach()
		{
			if (this.window == null)
			{
				return;
			}
			this.window.Closing += this.OnClosing;
			this.window.SourceInitialized += this.OnSourceInitialized;
		}

		private void OnSourceInitialized(object sender, EventArgs e)
		{
			this.RestorePlacement();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				this.SavePlacement();
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
			}
			// Unhooking both handlers and clearing the field ends this saver's work; any later
			// call finds window null and returns.
			if (this.window != null)
			{
				this.window.Closing -= this.OnClosing;
				this.window.SourceInitialized -= this.OnSourceInitialized;
				this.window = null;
			}
		}
	}
}
