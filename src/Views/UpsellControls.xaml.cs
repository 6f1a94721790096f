/*
 * Code-behind for a user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Views;

public sealed partial class StatusView : UserControl
{
    public StatusView()
    {
        InitializeComponent();
    }
}
