/*
 * Code-behind for a project picker. Choosing an entry in the project list closes the split button
 * and asks the main view model to load the chosen path. Clicking a menu item closes whichever
 * enclosing drop-down or split button is open.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class ProjectSelectorView : UserControl
{
    public ProjectSelectorView()
    {
        InitializeComponent();
    }

    private void ItemListBox_MouseLeftButtonUp(object _, MouseButtonEventArgs _2)
    {
        // The popup closes first, even when no usable path is selected.
        ProjectsSplitButton.IsOpen = false;
        if (ProjectsListBox.SelectedValue is string path && !string.IsNullOrEmpty(path))
            _vm.LoadProjectCommand.Execute(path);
    }

    /// <summary>
    /// Reads and casts DataContext on each access, so the view needs a MainViewModel there by the
    /// time an item is picked.
    /// </summary>
    private MainViewModel _vm => (MainViewModel)DataContext;

    /// <summary>
    /// Automatically close the dropdown button after the command has been selected
    /// </summary>
    private void MenuItem_Click(object sender, RadRoutedEventArgs args)
    {
        if (sender is RadMenuItem mi)
        {
            RadDropDownButton? dropDownButton = mi.ParentOfType<RadDropDownButton>();
            // The drop-down button is checked first; the split button is closed only when no open
            // drop-down button encloses the item.
            if (dropDownButton is not null && dropDownButton.IsOpen)
            {
                dropDownButton.IsOpen = false;
            }
            else
            {
                RadSplitButton? splitButton = mi.ParentOfType<RadSplitButton>();
                if (splitButton is not null && splitButton.IsOpen)
                    splitButton.IsOpen = false;
            }
        }
        // The click is marked handled even when the sender is not a RadMenuItem, which stops it
        // from routing further.
        args.Handled = true;
    }
}
