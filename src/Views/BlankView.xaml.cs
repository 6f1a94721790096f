/*
 * Plain user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Views
{
    public sealed partial class BlankView : UserControl
    {
        public BlankView()
        {
            InitializeComponent();
        }
    }
}
