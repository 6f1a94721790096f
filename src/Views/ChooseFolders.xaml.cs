/*
 * Manages the project's folder list box. Dropped file-system paths are passed to the
 * ProjectViewModel, and context-menu commands remove entries from its Folders collection. The
 * drag-over handler shows a Copy effect only when every dropped path is a directory, but the drop
 * handler forwards each non-null path to acn without checking it. DataContext must be a
 * ProjectViewModel.
 */
using PermissionsReporter.Model;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Settings;

namespace Views
{
    /// <summary>
    /// Interaction logic for ChooseFolders.xaml
    /// </summary>
    public partial class ChooseFolders : UserControl
    {

        #region Constructor
        public ChooseFolders()
        {
            this.InitializeComponent();
            this.AttachDragDropHandlers();
        }
        #endregion

        #region Private Functions
        private ProjectViewModel GetViewModel()
        {
            return (ProjectViewModel)DataContext;
        }
        private void AttachDragDropHandlers()
        {

            // add handler for drag/drop operations on the ListBox
            DragDropManager.AddDropHandler(folderListBox, (sender, args) =>
            {
                if (args.Data is DataObject dataObject && dataObject.ContainsFileDropList())
                {
                    foreach (string filename in dataObject.GetFileDropList())
                    {
                        if (filename != null)
                        {
                            this.GetViewModel().acn(filename);
                        }
                    }
                }

                // Marking the drop handled stops further processing of this drop event.
                args.Handled = true;
            });

            // add handler for drag operations - this identifies any entries that are not folders and grays out the icon (reducing the drop effect).
            DragDropManager.AddDragOverHandler(folderListBox, OnDragOver);
        }
        private static void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // The flag starts false, so a drag with no file drop list, or with only null entries,
            // shows no drop effect.
            bool flag = false;
            if (e.Data is DataObject dataObject && dataObject.ContainsFileDropList())
            {
                foreach (string text in dataObject.GetFileDropList())
                {
                    if (text != null)
                    {
                        // The loop stops at the first non-directory. For example, dragging two
                        // folders and one file ends with the flag false and the effect None.
                        flag = (File.GetAttributes(text) & FileAttributes.Directory) == FileAttributes.Directory;
                        if (!flag)
                        {
                            break;
                        }
                    }
                }
            }

            e.Effects = (flag ? DragDropEffects.Copy : DragDropEffects.None);
            e.Handled = true;
        }

        private void RemoveSelectedFolders()
        {
            // The loop keeps removing the current SelectedItem until the selection is empty. It
            // relies on removal from Folders also dropping that item from the list box selection.
            while (folderListBox.SelectedItems.Count > 0)
            {
                if (folderListBox.SelectedItem is ProjectFolder itemToRemove)
                {
                    GetViewModel().Folders.Remove(itemToRemove);
                }
            }
        }
        private void RemoveCheckedFolders()
        {
            // Checked folders are collected first and removed afterwards, so Folders is not
            // changed while folderListBox.Items is being enumerated.
            List<ProjectFolder> folders = new List<ProjectFolder>();
            foreach (object item in folderListBox.Items)
            {
                if (item is ProjectFolder folder)
                {
                    if (folder.IsChecked)
                    {
                        folders.Add(folder);
                    }
                }
            }

            foreach (ProjectFolder folder in folders)
            {
                GetViewModel().Folders.Remove(folder);
            }
        }
        #endregion

        #region Events and Delegates
        private void MenuRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedFolders();
        }

        /// <summary>
        /// This removes only the checked folders, whether or not they are selected.
        /// </summary>
        private void MenuRemoveAllItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveCheckedFolders();
        }
        #endregion


    }
}
