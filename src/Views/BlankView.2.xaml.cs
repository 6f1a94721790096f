using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for BlankView.xaml
    /// </summary>
    public sealed partial class BlankView : UserControl
    {
        public BlankView()
        {
            // Loads the markup content; the control has no other behavior.
            this.InitializeComponent();
        }
    }
}
