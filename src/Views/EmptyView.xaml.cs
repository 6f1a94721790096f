/*
 * Code-behind for a view that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class EmptyView : UserControl
{
    public EmptyView()
    {
        InitializeComponent();
    }
}
