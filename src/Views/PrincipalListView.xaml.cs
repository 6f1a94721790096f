/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Views
{
    public sealed partial class PrincipalListView : UserControl
    {
        public PrincipalListView()
        {
            InitializeComponent();
        }
    }
}
