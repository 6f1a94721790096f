/*
 * Code-behind for a project menu of Telerik drop-downs backed by a MainViewModel: picking from the
 * project list loads that file through LoadProjectCommand, and clicking a menu item closes
 * whichever enclosing drop-down is open.
 */
#region Using Directives

using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;

#endregion

namespace Views;

/// <summary>
///     Interaction logic for ProjectMenuControl.xaml
/// </summary>
#pragma warning disable CA1515
public sealed partial class ProjectMenuControl
{
    public ProjectMenuControl()
    {
        this.InitializeComponent();
    }

    private MainViewModel GetViewModel()
    {
        return (MainViewModel)this.DataContext;
    }

    [SuppressMessage("ReSharper", "RedundantLambdaSignatureParentheses")]
    private void OnProjectListMouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
    {
        // Closed before the check below, so the popup shuts even when nothing valid is selected.
        this.SplitButton.IsOpen = false;
        if (this.ProjectListBox.SelectedValue is string filePath && !string.IsNullOrEmpty(filePath))
        {
            this.GetViewModel().LoadProjectCommand.Execute(filePath);
        }
    }

    [SuppressMessage("ReSharper", "RedundantLambdaSignatureParentheses")]
    private void OnMenuItemClick(object? sender, RadRoutedEventArgs e)
    {
        if (sender is RadMenuItem menuItem)
        {
            var dropDown = menuItem.ParentOfType<RadDropDownButton>();
            // An open RadDropDownButton ancestor takes priority; the split button is checked only
            // when none is open.
            if (dropDown is { IsOpen: true })
            {
                dropDown.IsOpen = false;
            }
            else
            {
                var splitButton = menuItem.ParentOfType<RadSplitButton>();
                if (splitButton is { IsOpen: true })
                {
                    splitButton.IsOpen = false;
                }
            }
        }

        // Set for every sender, so the click stops routing to ancestor handlers.
        e.Handled = true;
    }
}
#pragma warning restore CA1515
