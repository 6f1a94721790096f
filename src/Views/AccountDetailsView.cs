/*
 * Shows the details of one permission entry, taken from its DataContext, and handles its buttons.
 * The properties button looks up directory properties for the entry on the computer named in its
 * path and shows them in a modal window. The copy buttons put single entry fields on the
 * clipboard. The parent group link asks the results view, through the default weak-reference
 * messenger, to scroll to the matching node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.FileSystem;

namespace Views
{
    public sealed partial class AccountDetailsView : UserControl, IComponentConnector
    {
        public AccountDetailsView()
        {
            InitializeComponent();
        }

        #region Properties

        private void OnPropertiesClick(object sender, RoutedEventArgs args)
        {
            FolderPermissionEntry entry = (FolderPermissionEntry)DataContext;
            // A missing entry throws here, before the try block, so it is not turned into a
            // warning message.
            if (entry == null)
            {
                throw new NullReferenceException("No account is selected.");
            }
            try
            {
                using (ProgressScope progress = new ProgressScope())
                {
                    string computer = PathHelper.GetComputerFromPath(entry.FullPath);
                    Dictionary<string, List<string>> properties = AdHelper.GetDirectoryEntryProperties(entry.GetDirectoryEntryPath(), computer);
                    // The scope is disposed before the modal dialog opens, so it does not stay
                    // open while the dialog waits; the using block still disposes it when the
                    // lookup throws.
                    progress.Dispose();
                    new AdPropertiesWindow(properties) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any failure from the path parsing, the directory lookup or the window is shown
                // as a warning owned by the window that hosts this view.
                MessageDisplay.ShowWarning(ex.Message, Window.GetWindow(this));
            }
        }

        #endregion

        #region ClipboardButtons

        private void OnCopyDisplayNameClick(object sender, RoutedEventArgs args)
        {
            // Each copy handler casts the DataContext again at click time, so it copies from
            // whichever entry is bound at that moment.
            Clipboard.SetText(((FolderPermissionEntry)DataContext).DisplayName);
        }

        private void OnCopyAccountNameClick(object sender, RoutedEventArgs args)
        {
            Clipboard.SetText(((FolderPermissionEntry)DataContext).AccountName);
        }

        private void OnCopySidClick(object sender, RoutedEventArgs args)
        {
            Clipboard.SetText(((FolderPermissionEntry)DataContext).SidString);
        }

        private void OnCopyParentGroupClick(object sender, RoutedEventArgs args)
        {
            Clipboard.SetText(((FolderPermissionEntry)DataContext).ParentGroupName);
        }

        private void OnCopyHistoricalSidClick(object sender, RoutedEventArgs args)
        {
            Clipboard.SetText(((FolderPermissionEntry)DataContext).HistoricalSidString);
        }

        #endregion

        #region Links

        private void OnParentGroupClick(object sender, RoutedEventArgs args)
        {
            FolderPermissionEntry? row = (FolderPermissionEntry)DataContext;
            if (String.IsNullOrEmpty(row.ParentGroupName))
            {
                return;
            }
            // Only the permission nodes under the row's own result node are searched, and names
            // are matched with string.Equals, which is ordinal and case-sensitive.
            ResultNode node = row.Parent;
            if (node.HasPermissionsNodes)
            {
                foreach (PermissionNode permNode in node.PermissionsNodes)
                {
                    if (permNode.AccountName.Equals(row.ParentGroupName))
                    {
                        IMessengerExtensions.Send(WeakReferenceMessenger.Default, new ScrollResultsToItemMessage(permNode));
                        return;
                    }
                    if (permNode.HasGroupMembers)
                    {
                        foreach (GroupMemberNode groupMember in permNode.GroupMemberNodes.Where((gm) => gm.AccountName.Equals(row.ParentGroupName)))
                        {
                            IMessengerExtensions.Send(WeakReferenceMessenger.Default, new ScrollResultsToItemMessage(groupMember));
                            // This break leaves only the member loop, so the search carries on
                            // with later permission nodes and may send further scroll messages.
                            break;
                        }
                    }
                }
            }
        }

        #endregion

    }
}
