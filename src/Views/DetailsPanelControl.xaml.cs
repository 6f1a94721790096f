/*
 * Code-behind for a panel whose DataContext is an AccessEntry. Its buttons copy the entry's names
 * or SID strings to the clipboard, and ask the app through WeakReferenceMessenger to show the
 * group the entry is a member of. Another button loads the directory properties of the entry's
 * principal, shows them in a modal PropertiesWindow and reports any failure in an error dialog.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.ActiveDirectory;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed partial class DetailsPanelControl : UserControl
{
    public DetailsPanelControl()
    {
        InitializeComponent();
    }

    private void OnButtonCopyDisplayNameClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((AccessEntry)DataContext).DisplayName);
    }

    private void OnButtonCopyDomainName_OnClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((AccessEntry)DataContext).AccountName);
    }

    private void OnButtonCopySidString_OnClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((AccessEntry)DataContext).SidString);
    }

    private void OnButtonCopyMemberOfClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((AccessEntry)DataContext).ParentGroupName);
    }

    private void OnButtonCopyHistoricalSidString_OnClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((AccessEntry)DataContext).HistoricalSidString);
    }

    private void OnButtonShowMemberOfGroupClick(object sender, RoutedEventArgs e)
    {
        var vm = (AccessEntry)DataContext;

        // There is nothing to navigate to when the entry has no parent group name or its parent
        // folder has no permission nodes.
        if (string.IsNullOrEmpty(vm.ParentGroupName)) return;
        if (!vm.Parent.HasPermissionsNodes) return;

        // Each top-level node is checked first, and a match there is sent and ends the search;
        // otherwise that node's group members are searched by the same Equals comparison on the
        // account name.
        foreach (var rootNode in vm.Parent.PermissionsNodes)
        {
            if (rootNode.AccountName.Equals(vm.ParentGroupName))
            {
                WeakReferenceMessenger.Default.Send(new NodeWrapper(rootNode));
                return;
            }

            if (!rootNode.HasGroupMembers) continue;
            var node = rootNode.GroupMemberNodes.Where(m => m.AccountName.Equals(vm.ParentGroupName)).FirstOrDefault();
            if (node == null) continue;
            WeakReferenceMessenger.Default.Send(new NodeWrapper(node));
        }
    }

    private void OnButtonShowPropertiesClick(object sender, RoutedEventArgs e)
    {
        var vm = (AccessEntry)DataContext;
        if (vm is null) throw new NullReferenceException();
        try
        {
            using var wc = new WaitCursorScope();

            // The computer is taken from the entry's path and passed with the principal to the
            // property lookup.
            var computer = PermissionsReporter.Core.FileSystem.PathHelper.GetComputerFromPath(vm.FullPath);
            var propertyList = AdHelper.GetDirectoryEntryProperties(vm.GetPrincipal(), computer);

            // The wait cursor ends before the modal dialog opens, so it does not stay up while the
            // dialog is shown.
            wc.Dispose();
            var dlg = new PropertiesWindow(propertyList) {
                Owner = Window.GetWindow(this)
            };

            dlg.ShowDialog();
        }
        catch (Exception ex)
        {
            DialogService.ShowError(ex.Message, Window.GetWindow(this));
        }
    }
}
