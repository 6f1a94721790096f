/*
 * Code-behind for a grid of access entries whose sorting, context-menu commands and reloads go
 * through a shared permissions store and the messenger. A column sort click is intercepted: the
 * compiled property getter for the column is handed to the store, the grid is refilled from the
 * store's sorted list, and the grid's own sort is cancelled. Right-clicking selects the row under
 * the pointer, so the chosen menu command acts on that row. A command either copies a field,
 * changes filter rules, or is forwarded as a message when its tag is unknown. Messages from
 * elsewhere can run the same commands, reload the grid or clear it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Utility;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Views;

public sealed partial class AccountGridView : UserControl
{
    /// <summary>
    /// Built once when the type is first used and shared by all instances; it maps AccessEntry
    /// property names to getters that box the value as object.
    /// </summary>
    private static readonly Dictionary<string, Func<AccessEntry, object>> propertyAccessors = CreatePropertyAccessors()
        ;

    public AccountGridView()
    {
        InitializeComponent();
        RegisterMessages();
    }

    public void SaveGridState(GridViewPersistenceHelper persistenceHelper, int index)
    {
        if (accountGrid != null)
        {
            // Sort descriptors are cleared before persisting, so the saved state never carries a
            // grid-level sort, which matches sorting being done by the store.
            accountGrid.SortDescriptors.Clear();
            // The key is a fixed prefix plus the index, so each index keeps its own state;
            // RestoreGridState must be called with the same index to read it back.
            persistenceHelper.PersistObjectState(accountGrid, "1efe8ee1-067e-4fab-9fca-3adc54b1be2e" + index);
        }
    }

    public void RestoreGridState(GridViewPersistenceHelper persistenceHelper, int index)
    {
        if (accountGrid != null)
        {
            persistenceHelper.RestoreObjectState(accountGrid, "1efe8ee1-067e-4fab-9fca-3adc54b1be2e" + index);
        }
    }

    private void OnContextMenuItemClick(object sender, RadRoutedEventArgs e)
    {
        // The selected item is the right-clicked row, set by OnContextMenuOpened; without a
        // selection the click does nothing.
        PermissionsNode? message = accountGrid.SelectedItem as PermissionsNode;
        if (message == null)
        {
            return;
        }
        RadMenuItem? menuItem = e.OriginalSource as RadMenuItem;
        if (menuItem != null)
        {
            // The menu item's command parameter is the tag that picks the command.
            HandleMenuCommand(message, (string)menuItem.CommandParameter);
        }
    }

    /// <summary>
    /// Runs the command named by tag for one entry. Known tags copy a field of the entry's
    /// principal or its description to the clipboard, or reset and append filter rules and then
    /// broadcast a TaggedValue. Any other tag, including null, is sent on as a NamedSource carrying
    /// the entry's parent so another recipient can handle it.
    /// </summary>
    private static void HandleMenuCommand(AccessEntry value, string? tag)
    {
        // Set to false only by the default branch; a command that throws still counts as handled
        // and is not forwarded.
        bool success = true;
        try
        {
            switch (tag)
            {
                case "1efe8ee0-067e-4fab-9fca-3adc54b1be2e":
                    Clipboard.SetText(value.GetPrincipal().SidString);
                    break;
                case "1efe8ee1-067e-4fab-9fca-3adc54b1be2e":
                    Clipboard.SetText(value.GetPrincipal().AccountName);
                    break;
                case "1efe8ee2-067e-4fab-9fca-3adc54b1be2e":
                    Clipboard.SetText(value.GetPrincipal().DisplayName);
                    break;
                case "1d3775d29b134eb79b2f60a85b57d7cf":
                    Clipboard.SetText(value.BuildDescription(true));
                    break;
                case "1d3775d29b134eb79b2f60a85b57d7d0":
                    // Resetting the rule group first replaces the current filter; the cases
                    // without ResetRuleGroup add to it instead.
                    FilterRuleManager.GetInstance().ResetRuleGroup();
                    FilterRuleManager.ImportRuleStringIfValid(value.SidString);
                    WeakReferenceMessenger.Default.Send(new TaggedValue(ResourceStringLoader.GetString(401136800)));
                    break;
                case "1d3775d29b134eb79b2f60a85b57d7d1":
                    FilterRuleManager.ImportRuleStringIfValid(value.SidString);
                    WeakReferenceMessenger.Default.Send(new TaggedValue(ResourceStringLoader.GetString(401136800)));
                    break;
                case "1d3775d29b134eb79b2f60a85b57d7d2":
                    FilterRuleManager.GetInstance().ResetRuleGroup();
                    FilterRuleManager.ImportRuleString(value.AccountName);
                    WeakReferenceMessenger.Default.Send(new TaggedValue(ResourceStringLoader.GetString(401136800)));
                    break;
                case "1d3775d29b134eb79b2f60a85b57d7d3":
                    FilterRuleManager.ImportRuleString(value.AccountName);
                    WeakReferenceMessenger.Default.Send(new TaggedValue(ResourceStringLoader.GetString(401136800)));
                    break;
                default:
                    success = false;
                    break;
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService.ShowError(ex.Message, null);
        }
        if (!success)
        {
            WeakReferenceMessenger.Default.Send(new NamedSource(value.Parent, tag));
        }
    }

    /// <summary>
    /// Compiles one getter per public readable, non-indexed property of AccessEntry. Keys compare
    /// ordinally, so a column's data member name must match the property name exactly, case
    /// included. A repeated name overwrites the earlier entry instead of throwing.
    /// </summary>
    private static Dictionary<string, Func<AccessEntry, object>> CreatePropertyAccessors()
    {
        Dictionary<string, Func<AccessEntry, object>> accessors = new Dictionary<string, Func<AccessEntry, object>>(StringComparer.Ordinal);
        ParameterExpression parameterItem = Expression.Parameter(typeof(AccessEntry), "item");
        foreach (PropertyInfo propertyInfo in typeof(AccessEntry).GetProperties())
        {
            // Skip parameterized properties (e.g., this[int])
            if (propertyInfo.GetIndexParameters().Length == 0 && propertyInfo.CanRead)
            {
                try
                {
                    // Expression.Convert to object boxes value-type properties, so every getter
                    // fits Func<AccessEntry, object>; a property whose expression cannot be built
                    // or compiled is left out and later sort clicks on its column do nothing.
                    var lambda = Expression.Lambda<Func<AccessEntry, object>>(Expression.Convert(Expression.Property(parameterItem, propertyInfo), typeof(object)), parameterItem);
                    accessors[propertyInfo.Name] = lambda.Compile();
                }
                catch
                {
                    // If compilation fails, skip this property
                }
            }
        }
        return accessors;
    }

    /// <summary>
    /// Replaces the grid's built-in sorting: the store sorts by the column's compiled getter and
    /// the grid is refilled, so sorting follows the store's order and not the grid's view.
    /// </summary>
    private void OnAccountGridSorting(object sender, GridViewSortingEventArgs e)
    {
        GridViewDataColumn? column = e.Column as GridViewDataColumn;
        if (column is null)
        {
            return;
        }

        string dataMemberName = column.GetDataMemberName();
        // Columns without a data member matching a getter keep the grid's default sorting, since
        // the event is not cancelled.
        if (!propertyAccessors.TryGetValue(dataMemberName, out Func<AccessEntry, object>? access))
        {   // The specified sort member doesn't correspond to a property of AccessEntry
            return;
        }

        // Cycles None to Ascending to Descending to None. Leaving Descending keeps ascending order.
        switch (e.OldSortingState)
        {
            case SortingState.Descending:
                e.NewSortingState = SortingState.None;
                PermissionsStore.GetInstance().SetSortKey(access, true);
                break;
            case SortingState.None:
                e.NewSortingState = SortingState.Ascending;
                PermissionsStore.GetInstance().SetSortKey(access, true);
                break;
            case SortingState.Ascending:
                e.NewSortingState = SortingState.Descending;
                PermissionsStore.GetInstance().SetSortKey(access, false);
                break;
            default:
                throw new InvalidEnumArgumentException();
        }

        // The refill keeps the current group-membership toggle, so sorting does not change which
        // rows are shown.
        ReloadItems(includeGroupToggle.IsChecked.GetValueOrDefault());
        MemoryManagement.FlushMemory();
        e.Cancel = true; // Don't rebuild the list, we've already done that above
    }

    private void RegisterMessages()
    {
        // Lets other views run the same context-menu commands by sending a LabeledItem whose label
        // is the tag.
        WeakReferenceMessenger.Default.Register<LabeledItem>(this, (_, m) => HandleMenuCommand(m.Item, m.Label));
        WeakReferenceMessenger.Default.Register<GroupMembershipOptions>(this, OnGroupMembershipOptions);
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, OnTaggedValue);
    }

    private void ReloadItems(bool includeGroupMembers)
    {
        // The wait cursor is disposed in the finally block, so it is restored even when clearing
        // or refilling the grid throws.
        WaitCursorScope scope = new WaitCursorScope();
        try
        {
            // The old source is cleared before the new sorted sequence is set.
            accountGrid.ClearItemSource();
            accountGrid.ResetItemsSource(PermissionsStore.GetInstance().GetSortedPermissionNodes(includeGroupMembers));
        }
        finally
        {
            scope.Dispose();
        }
    }

    private void ClearItems()
    {
        accountGrid.ClearItemSource();
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        if (sender is not RadContextMenu contextMenu)
        {
            return;
        }

        // If the user pressed the right mouse button over the header, don't open the context menu:
        GridViewHeaderCell headerCell = contextMenu.GetClickedElement<GridViewHeaderCell>();
        if (headerCell is not null)
        {
            contextMenu.IsOpen = false;
            return;
        }

        GridViewRow row = contextMenu.GetClickedElement<GridViewRow>();
        // A click outside any row leaves row null, so gridView is null and the selection stays as
        // it was.
        RadGridView gridView = (row as RadRowItem)?.GetVisualParent<RadGridView>();
        if (gridView is not null)
        {
            // Select the row on which the right mouse button was pressed. Selecting the row on mouse down didn't work in the GridView;
            // we have to wait until we reach the MouseUp event.
            gridView.SelectedItem = row?.Item;
        }
    }

    private void OnGroupMembershipOptions(object recipient, GroupMembershipOptions message)
    {
        // An explicit value in the message wins; a null value falls back to the toggle's state,
        // treating an unset toggle as false.
        if (message.IncludeGroupMembers.HasValue)
        {
            ReloadItems(message.IncludeGroupMembers.Value);
            return;
        }
        ReloadItems(includeGroupToggle.IsChecked.GetValueOrDefault());
    }

    private void OnTaggedValue(object recipient, TaggedValue message)
    {
        // Every other tag is ignored here.
        if (message.Tag == "ResultsCleared")
        {
            ClearItems();
        }
    }
}
