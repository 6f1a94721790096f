/*
 * Code-behind for the preset panel control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Permissions.Views
{
    public sealed partial class FilterPresetPanel : UserControl
    {
        public FilterPresetPanel()
        {
            InitializeComponent();
        }
    }
}
