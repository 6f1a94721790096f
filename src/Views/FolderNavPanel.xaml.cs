/*
 * Code-behind for a Telerik tree of folders and their access entries. Messenger handlers reveal
 * and select nodes. Context-menu commands act on the folder whose row was right-clicked. Buttons
 * and F3 step through items that match the selected navigation preset. Commands are plain strings
 * loaded from resources: SetFolderMenuCommands writes them onto the menu items, and
 * OnContextMenuItemClick and ExecuteFolderCommand compare against the same strings. clickedItem is
 * the shared state that ties a menu click to its tree row.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class FolderTreeView : UserControl
{
    /// <summary>
    /// Set only when the context menu opens, and kept after it closes. CollapseContextNode and the
    /// expand-levels command therefore act on the row last right-clicked. It stays null until the
    /// first menu opens.
    /// </summary>
    private RadTreeViewItem? clickedItem;

    public FolderTreeView()
    {
        InitializeComponent();
        // Paths given to BringPathIntoView are joined with this key (FileSystemNode.JoinSegments).
        treeView.PathSeparator = ResourceStringLoader.GetString(401142221);
        SetFolderMenuCommands();
        // WeakReferenceMessenger holds recipients weakly, so these registrations do not keep the
        // control alive on their own.
        RegisterNodeMessages();
        RegisterSourceMessages();
        RegisterValueMessages();
        // The handler regenerates the tree's containers so theme-dependent styles are applied
        // again.
        ThemeSettings.Instance.ThemeChanged += new ThemeSettings.ThemeChangedHandler(OnThemeChanged);
    }

    /// <summary>
    /// Gives the folder menu's items, in their order in the markup, the commands that
    /// OnContextMenuItemClick and ExecuteFolderCommand compare; the last item holds the
    /// expand-levels commands, each with its level count.
    /// </summary>
    private void SetFolderMenuCommands()
    {
        // The positions in this array must match the order of the menu items in markup. Inserting
        // an item in markup without updating this array shifts every command by one. The menu
        // needs at least 12 items: 11 command items, then the submenu read at index keys.Length.
        int[] keys = { 401126433, 401127135, 401127116, 401126403, 401127101, 401127080, 401126630, 401126416, 401126610, 401126471, 401126455 };
        RadContextMenu menu = (RadContextMenu)Resources["FolderContextMenu"];
        for (int i = 0; i < keys.Length; i++)
        {
            ((RadMenuItem)menu.Items[i]).CommandParameter = ResourceStringLoader.GetString(keys[i]);
        }
        foreach (RadMenuItem levelItem in ((RadMenuItem)menu.Items[keys.Length]).Items)
        {
            // The parameter is the prefix, then the separator, then the item's Tag.
            // ExecuteFolderCommand splits on that separator and needs exactly two non-empty parts,
            // so each Tag must be a positive whole number.
            levelItem.CommandParameter = ResourceStringLoader.GetString(401126603) + ResourceStringLoader.GetString(401142121) + levelItem.Tag;
        }
    }

    public void SaveTreeWidth()
    {
        // Convert.ToInt32 rounds the double width. A width of 0 is not stored, so a collapsed
        // column never overwrites the saved value.
        int width = Convert.ToInt32(treeColumn.Width.Value);
        if (width > 0)
        {
            AppSettings.SetSecondaryNumber(width);
        }
    }

    public void RestoreTreeWidth()
    {
        // A stored value below 0 means nothing was saved. The restored width is in pixels.
        if (AppSettings.GetSecondaryNumber() > -1)
        {
            treeColumn.Width = new GridLength(AppSettings.GetSecondaryNumber());
        }
    }

    private void RegisterNodeMessages()
    {
        // The path is joined with the same separator the tree uses, so BringPathIntoView can
        // realize each ancestor before the node is expanded and selected.
        WeakReferenceMessenger.Default.Register<FolderNode>(this, (recipient, node) =>
        {
            treeView.BringPathIntoView(node.JoinSegments());
            node.Expanded = true;
            node.Selected = true;
        });
        WeakReferenceMessenger.Default.Register<NodeWrapper>(this, OnNodeWrapperMessage);
    }

    private void RegisterSourceMessages()
    {
        // Runs the same command path as the folder menu. An expand-levels command sent this way
        // collapses whichever row the menu was last opened on, if there is one.
        WeakReferenceMessenger.Default.Register<NamedSource>(this, (recipient, message) =>
        {
            ExecuteFolderCommand(message.Source, message.Name);
        });
    }

    public void CollapseTree()
    {
        treeView.CollapseAll();
    }

    public void CollapseContextNode()
    {
        // Does nothing until a context menu has opened on a tree row.
        clickedItem?.CollapseAll();
    }

    public void SelectFirstItem()
    {
        if (treeView.Items.Count > 0)
        {
            // Clearing the selection first leaves the root as the only selected item. The cast
            // below assumes root items are FolderNode instances.
            treeView.SelectedItems.Clear();
            treeView.SelectedItem = treeView.Items[0];
            if (treeView.SelectedItem != null)
            {
                ((FolderNode)treeView.SelectedItem).Expanded = true;
            }
        }
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        if (sender is RadContextMenu menu)
        {
            // Null when the menu opens away from a tree row; the click handler then returns
            // without acting.
            clickedItem = menu.GetClickedElement<RadTreeViewItem>();
        }
    }

    private void OnContextMenuItemClick(object sender, RadRoutedEventArgs e)
    {
        if (e.OriginalSource is not RadMenuItem menuItem)
        {
            return;
        }
        if (clickedItem == null)
        {
            return;
        }
        object? item = clickedItem.Item;
        if (item is FolderNode folder)
        {
            string? command = menuItem.CommandParameter as string;
            // Expand-all and collapse are handled here rather than in ExecuteFolderCommand because
            // they need the row's container, not just its data item.
            if (command == ResourceStringLoader.GetString(401126471))
            {
                clickedItem.ExpandAll();
            }
            else if (command == ResourceStringLoader.GetString(401126455))
            {
                // Collapsing the root collapses the whole tree and reselects the root. Any other
                // row collapses only its own subtree.
                if (treeView.Items.Count > 0 && clickedItem.DataContext == treeView.Items[0])
                {
                    treeView.CollapseAll();
                    SelectFirstItem();
                }
                else
                {
                    clickedItem.CollapseAll();
                }
            }
            else
            {
                ExecuteFolderCommand(folder, command);
            }
            return;
        }
        if (item is AccessEntry entry)
        {
            // Menu commands on an access entry are not run here. They are sent as a LabeledItem
            // message for another recipient, and the menu item must carry a string parameter.
            WeakReferenceMessenger.Default.Send(new LabeledItem(entry, (string)menuItem.CommandParameter!));
            return;
        }
    }

    private MainViewModel GetViewModel()
    {
        // Relies on the inherited DataContext being a MainViewModel; any other type throws
        // InvalidCastException.
        return (MainViewModel)base.DataContext;
    }

    private void ExecuteFolderCommand(FolderNode folder, string? command)
    {
        // Any exception except OutOfMemoryException is shown in an error dialog, so one failing
        // command does not end the handler's caller. This includes clipboard errors and a
        // non-numeric level count.
        try
        {
            if (command == ResourceStringLoader.GetString(401126433))
            {
                PathHelper.OpenPath(folder.FullPath);
            }
            else if (command == ResourceStringLoader.GetString(401127135))
            {
                Clipboard.SetText(folder.FullPath);
            }
            else if (command == ResourceStringLoader.GetString(401127116))
            {
                // Copies only the last non-empty segment of the name. A trailing separator is
                // ignored, and a name with no segments copies an empty string.
                Clipboard.SetText(folder.Name.Split(PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty);
            }
            else if (command == ResourceStringLoader.GetString(401126403))
            {
                Clipboard.SetText(folder.BuildPermissionsSummary(true));
            }
            else if (command == ResourceStringLoader.GetString(401127101))
            {
                WindowsApi.ShowFileProperties(folder.FullPath, null);
            }
            else if (command == ResourceStringLoader.GetString(401127080))
            {
                WindowsApi.ShowFileProperties(folder.FullPath, ResourceStringLoader.GetString(401126733));
            }
            else if (command == ResourceStringLoader.GetString(401126630))
            {
                PathHelper.CmdPromptHere(folder.FullPath);
            }
            else if (command == ResourceStringLoader.GetString(401126416))
            {
                folder.RemoveFromParent();
                // Removal is followed by a view-model refresh so values derived from the tree
                // reflect the missing folder.
                GetViewModel().RefreshDerivedProperties(true);
            }
            else if (command == ResourceStringLoader.GetString(401126610))
            {
                AddFolderExclusion(folder.FullPath);
            }
            else if (command != null && command.StartsWith(ResourceStringLoader.GetString(401126603), StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = command.Split(new string[] { ResourceStringLoader.GetString(401142121) }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    // Throws FormatException for a non-numeric Tag; the catch below turns this
                    // into an error dialog.
                    int levels = Convert.ToInt32(parts[1]);
                    if (levels > 0)
                    {
                        // Worked example: Tag 2 on a folder at Depth 3 collapses the row, then
                        // calls ExpandToDepth(3 + 3), that is ExpandToDepth(6). Collapsing first
                        // means only the requested levels end up open.
                        levels++;
                        clickedItem?.CollapseAll();
                        folder.ExpandToDepth(folder.Depth + levels);
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService.ShowError(ex.Message, null);
        }
    }

    private static void AddFolderExclusion(string path)
    {
        // Pre-fills an exclusion that matches this exact folder path and passes it to the editor
        // dialog.
        Exclusion exclusion = new()
        {
            Type = Exclusion.ExclusionType.FolderPath,
            PathOrName = path,
            ExclusionOp = Exclusion.ExclusionOperator.IsEqualTo
        };
        // Setting Owner keeps the dialog above the main window. ShowDialog blocks until the dialog
        // closes, and its result is ignored.
        var dialog = new ProjectEditorDialog(false, ResourceStringLoader.GetString(401126590), exclusion)
        {
            Owner = Application.Current.MainWindow
        };
        dialog.ShowDialog();
    }

    private void RegisterValueMessages()
    {
        WeakReferenceMessenger.Default.Register<ValueHolder>(this, OnValueHolderMessage);
    }

    private void OnNextClick(object sender, RoutedEventArgs e)
    {
        Navigate(NavigationDirection.Next);
    }

    private void OnPreviousClick(object sender, RoutedEventArgs e)
    {
        Navigate(NavigationDirection.Previous);
    }

    private void Navigate(NavigationDirection direction)
    {
        FilterRulePresetItem preset = GetViewModel().SelectedNavigationPreset;
        if (preset == null)
        {
            // With no preset selected, navigation does nothing and gives no beep.
            return;
        }
        object? selected = treeView.SelectedItem;
        // The search starts from the current selection, which may be null.
        object? found = FilterEvaluator.GetInstance().FindItem(selected, preset, direction);
        if (found != null)
        {
            ShowItem(found);
        }
        else
        {
            // The beep is the only feedback when no further match exists in that direction.
            SystemSounds.Beep.Play();
        }
    }

    private void ShowItem(object item)
    {
        if (item is FolderNode folder)
        {
            treeView.BringPathIntoView(folder.JoinSegments());
            folder.Expanded = true;
            folder.Selected = true;
        }
        else if (item is AccessEntry entry)
        {
            // The parent folder is revealed and expanded so the entry's container can exist.
            // Permission rows are selected directly. Other entries go through a NodeWrapper
            // message, which this control handles itself in OnNodeWrapperMessage.
            treeView.BringPathIntoView(entry.Parent.JoinSegments());
            entry.Parent.Expanded = true;
            if ((object)entry is PermissionsNode permissions)
            {
                permissions.Selected = true;
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new NodeWrapper(entry));
            }
        }
    }

    /// <summary>
    /// Because this method is declared with new, it hides UIElement.OnPreviewKeyDown rather than
    /// overriding it, so WPF never calls it; the owner must forward key events to it. F3 moves to
    /// the next match and Shift+F3 to the previous one. Marking the event handled stops further
    /// processing of the key.
    /// </summary>
    public new void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F3 && GetViewModel().CanNavigate)
        {
            NavigationDirection direction = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift ? NavigationDirection.Previous : NavigationDirection.Next;
            Navigate(direction);
            e.Handled = true;
        }
    }

    private void OnThemeChanged(bool changed)
    {
        // Refresh rebuilds the item containers so the style selector and templates pick up the new
        // theme resources; the bool argument is not used.
        treeView.Items.Refresh();
        treeView.UpdateLayout();
    }

    private void OnNodeWrapperMessage(object recipient, NodeWrapper message)
    {
        AccessEntry entry = message.GetNode();
        treeView.BringPathIntoView(entry.Parent.JoinSegments());
        if ((object)entry is GroupNode)
        {
            // Group nodes are matched by key among the members of the permission row that holds
            // them, not by reference, since each enumeration builds new member nodes; this needs
            // that row's container to exist.
            PermissionsNode? holder = entry.Parent.PermissionsNodes.FirstOrDefault(p => p.GroupMemberNodes.Any(m => m.GetKey().Equals(entry.GetKey())));
            // Returns silently when no permission row lists a matching member, or when that row's
            // container is not realized.
            if (holder == null || treeView.ContainerFromItemRecursive(holder) is not RadTreeViewItem parentContainer)
            {
                return;
            }
            // Only the first child whose key matches is selected.
            foreach (object? child in parentContainer.Items)
            {
                if (child is GroupNode group && group.GetKey().Equals(entry.GetKey()))
                {
                    treeView.SelectedItem = group;
                    break;
                }
            }

            return;
        }
        // Entries that are not group members are selected through their own Selected flag.
        entry.Selected = true;
    }

    private void OnValueHolderMessage(object recipient, ValueHolder message)
    {
        // A ValueHolder's value is revealed the same way as a navigation result. Values that are
        // neither a folder nor an access entry are ignored.
        ShowItem(message.GetValue());
    }
}
