/*
 * Window that closes itself when Escape is pressed, caught on PreviewKeyDown so the key is seen
 * before any focused child control handles it.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace Reporting
{
    [Guid("5232B88E-7975-4497-B18C-361BA7E6FC5B")]
    public sealed partial class EnterToCloseWindow : Window
    {
        public EnterToCloseWindow()
        {
            this.InitializeComponent();
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            };
        }
    }
}
