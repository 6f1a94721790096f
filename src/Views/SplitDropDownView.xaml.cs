/*
 * Closes the open popup of a Telerik drop-down or split button as soon as a list box inside it
 * changes selection; the two handlers differ only in the ancestor type they search for.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class SplitDropDownView : UserControl
{
    public SplitDropDownView()
    {
        InitializeComponent();
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (sender is RadListBox listBox)
        {
            RadDropDownButton? splitButton = listBox.ParentOfType<RadDropDownButton>();
            if (splitButton is not null && splitButton.IsOpen)
            {
                splitButton.IsOpen = false;
            }
        }
        // Marked handled even when no open host was found, so the change does not bubble further.
        args.Handled = true;
    }

    private void ListBox_SelectionChanged_1(object sender, SelectionChangedEventArgs args)
    {
        if (sender is RadListBox listBox)
        {
            RadSplitButton? splitButton = listBox.ParentOfType<RadSplitButton>();
            if (splitButton is not null && splitButton.IsOpen)
            {
                splitButton.IsOpen = false;
            }
        }
        args.Handled = true;
    }
}
