/*
 * A window that closes itself when Escape is pressed. The preview key event sees the key on its
 * way down, before the focused child control handles it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Permissions.Views
{
    [Guid("5232B88E-7975-4497-B18C-361BA7E6FC5B")]
    public sealed partial class KeyCloseWindow : Window
    {
        public KeyCloseWindow()
        {
            this.InitializeComponent();
            this.PreviewKeyDown += OnWindowPreviewKeyDown;
        }

        private void OnWindowPreviewKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
