/*
 * Code-behind for a details panel bound to a PermissionsTreeItem. Copy buttons put single fields
 * on the clipboard. A parent-group link asks other views to select the matching node through a
 * GridRowSelectedMessage. A properties button reads directory-entry properties and shows them in a
 * modal PropertyGridView. Every handler casts DataContext directly, so a context of another type
 * throws.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.FileSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed partial class PrincipalDetailsView : UserControl
{
	public PrincipalDetailsView()
	{
		InitializeComponent();
	}

    private void ParentGroupLink_Click(object sender, RoutedEventArgs e)
    {
        PermissionsTreeItem item = (PermissionsTreeItem)base.DataContext;
        if (string.IsNullOrEmpty(item.ParentGroupName))
        {
            return;
        }
        FolderNode folder = item.Parent;
        if (!folder.HasPermissionsNodes)
        {
            return;
        }

        // Nodes are checked in order: a direct account-name match sends a message and stops;
        // otherwise that node's group members are searched.
        foreach (PermissionNode node in folder.PermissionsNodes)
        {
            // string.Equals here is ordinal and case-sensitive.
            if (node.AccountName.Equals(item.ParentGroupName))
            {
                WeakReferenceMessenger.Default.Send(new GridRowSelectedMessage(node));
                return;
            }
            else
            {
                if (!node.HasGroupMembers)
                {
                    continue;
                }

                // Only the first matching member is sent, but the outer loop continues, so later
                // nodes can still send messages.
                foreach (var member in node.GroupMemberNodes.Where(m => m.AccountName.Equals(item.ParentGroupName)))
                {
                    WeakReferenceMessenger.Default.Send(new GridRowSelectedMessage(member));
                    break;
                }
            }
        }
    }

    private void CopyDisplayNameButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((PermissionsTreeItem)base.DataContext).DisplayName);
    }

    private void CopyAccountNameButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((PermissionsTreeItem)base.DataContext).AccountName);
    }

    private void CopySidButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((PermissionsTreeItem)base.DataContext).SidString);
    }

    private void CopyParentGroupButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((PermissionsTreeItem)base.DataContext).ParentGroupName);
    }

    private void CopyHistoricalSidButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((PermissionsTreeItem)base.DataContext).HistoricalSidString);
    }

    private void ShowPropertiesButton_Click(object sender, RoutedEventArgs e)
    {
        PermissionsTreeItem item = (PermissionsTreeItem)base.DataContext;
        // Throws instead of showing the error dialog, because this check sits outside the try
        // block.
        if (item == null)
        {
            throw new NullReferenceException(StringLookup.xi(-225769559));
        }
        try
        {
            using (BusyScope busy = new BusyScope())
            {
                string computerFromPath = PathHelper.GetComputerFromPath(item.FullPath);
                Dictionary<string, List<string>> directoryEntryProperties = AdHelper.GetDirectoryEntryProperties(item.fil(), computerFromPath);
                // Disposed explicitly so the busy scope ends before ShowDialog blocks; the using
                // statement disposes it again on exit.
                busy.Dispose();
                new PropertyGridView(directoryEntryProperties)
                {
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            // Any failure in path parsing, the directory lookup or the dialog is reported by
            // message text, with this window as owner.
            ErrorFallback.vm(ex.Message, Window.GetWindow(this));
        }
    }
}
