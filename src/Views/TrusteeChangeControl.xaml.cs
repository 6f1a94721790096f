/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Views;

public sealed partial class PlaceholderView3 : UserControl
{
    public PlaceholderView3()
    {
        InitializeComponent();
    }
}
