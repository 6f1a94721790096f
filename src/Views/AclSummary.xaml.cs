/*
 * Code-behind for a user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Views;

public sealed partial class PlaceholderView2 : UserControl
{
    public PlaceholderView2()
    {
        InitializeComponent();
    }
}
