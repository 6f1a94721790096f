/*
 * Code-behind for a resource dictionary whose template buttons close, maximize or minimize the
 * window they are templated into.
 */
using System.Windows;
using PermissionsReporter.Core.Utility;

namespace Permissions.Views
{
    public sealed partial class WindowChromeResources : ResourceDictionary
    {
        public WindowChromeResources()
        {
            InitializeComponent();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // The sender's TemplatedParent is cast to a Window. The close runs through
            // LanguageUtils.IgnoreErrors, unlike maximize and minimize.
            LanguageUtils.IgnoreErrors(() => ((Window)((FrameworkElement)sender).TemplatedParent).Close());
        }

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Normal becomes Maximized; any other state, including Minimized, goes back to Normal.
            window.WindowState = window.WindowState == WindowState.Normal
                ? WindowState.Maximized
                : WindowState.Normal;
        }

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }
    }
}
