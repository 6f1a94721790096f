/*
 * Toggles row details for the grid row that holds keyboard focus; the command parameter is ignored
 * and CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

internal sealed class ExpandRowDetailsCommand : ICommand
{
    #region ICommand Members

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter)
    {
        // The row is null when the focused element is not a FrameworkElement or not inside a
        // GridViewRow, and that null is passed on unchanged.
        GridViewRow? gridViewRow = (Keyboard.FocusedElement as FrameworkElement)?.ParentOfType<GridViewRow>();
        PermissionsReporter.Controls.GridViewEx.ToggleRowDetails(gridViewRow);
    }

    #endregion
}
