namespace PermissionsReporter.Code_Behind;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeListView;

using System;
using System.Windows;
using System.Windows.Input;

/// <summary>
/// Toggles the tree row that holds keyboard focus; does nothing when focus is outside a
/// TreeListViewRow, on a non-FrameworkElement, or on a row that cannot expand.
/// </summary>
internal sealed class TreeRowExpandCommand : ICommand
{
  /// <summary>
  /// Never raised, since CanExecute always returns true.
  /// </summary>
  public event EventHandler? CanExecuteChanged;

  public bool CanExecute(object? e) => true;

  public void Execute(object? e)
  {
    // Get the current FocusedElement in WPF.
    FrameworkElement? par = Keyboard.FocusedElement as FrameworkElement;

    // Extract the treelistview element being focused on (TreeListViewRow).
    TreeListViewRow? trlvr = par?.ParentOfType<TreeListViewRow>();

    // And if its not null and indeed expandable as a row...
    if( trlvr is not null && trlvr.IsExpandable )
      // Then invert its IsExpanded property (basically a toggle).
      trlvr.IsExpanded = !trlvr.IsExpanded;
  } // Execute()
} // TreeRowExpandCommand (class)
