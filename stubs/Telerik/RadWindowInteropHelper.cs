// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Navigation.RadWindowInteropHelper): the attached
// AllowTransparency setting of a window.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>
    /// Window interop settings.
    /// </summary>
    public static class RadWindowInteropHelper
    {
        /// <summary>
        /// Attached: whether the window may be transparent. Passed on to Window.AllowsTransparency while the window
        /// has no native handle yet; WPF fixes that value once the window is shown, so later changes are kept only
        /// here.
        /// </summary>
        public static readonly DependencyProperty AllowTransparencyProperty = DependencyProperty.RegisterAttached(
            "AllowTransparency", typeof(bool), typeof(RadWindowInteropHelper), new PropertyMetadata(false, OnAllowTransparencyChanged));

        public static bool GetAllowTransparency(DependencyObject element)
        {
            return (bool)element.GetValue(AllowTransparencyProperty);
        }

        public static void SetAllowTransparency(DependencyObject element, bool value)
        {
            element.SetValue(AllowTransparencyProperty, value);
        }

        private static void OnAllowTransparencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window && new WindowInteropHelper(window).Handle == IntPtr.Zero)
            {
                bool allow = (bool)e.NewValue;
                if (!allow || window.WindowStyle == WindowStyle.None)
                {
                    window.AllowsTransparency = allow;
                }
            }
        }
    }
}
