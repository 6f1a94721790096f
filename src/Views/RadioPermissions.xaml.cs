/*
 * Code-behind for a user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Views;

public sealed partial class EmptyPanelView : UserControl
{
    public EmptyPanelView()
    {
        InitializeComponent();
    }
}
