/*
 * Lets the user build a project's folder list by dragging folders onto FolderListBox and trim it
 * through two menu commands. Drag-over accepts a drop as Copy only when each non-null dropped path
 * is a directory, and drop passes each non-null path to the view model's AddFolder. Every change
 * goes through the ProjectViewModel found in DataContext, which must hold that type before any
 * handler runs, or the cast fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using DragEventHandler = Telerik.Windows.DragDrop.DragEventHandler;
using DragDropEffects = System.Windows.DragDropEffects;
using PermissionsReporter.Model;

namespace PermissionsReporter.Views {
    /// <summary>
    /// Lists the folders of a project.
    /// </summary>
    public sealed partial class ProjectFoldersView : UserControl
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ProjectFoldersView()
        {
            this.InitializeComponent();

            this.InitializeDragDrop();
        }

        /// <summary>
        /// Read on each call, so a DataContext replaced after construction is picked up.
        /// </summary>
        private ProjectViewModel GetViewModel()
        {
            return (ProjectViewModel)this.DataContext;
        }

        private void InitializeDragDrop()
        {
            DragDropManager.AddDropHandler(
                this.FolderListBox, new DragEventHandler((e, args) =>
                {
                    // Only file-list payloads are acted on; any other payload is still marked
                    // handled and ignored.
                    if (args.Data is DataObject data && data.ContainsFileDropList())
                    {
                        foreach (var path in data.GetFileDropList().Cast<string>())
                        {
                            if (path is not null)
                            {
                                this.GetViewModel().AddFolder(path);
                            }
                        }
                    }

                    args.Handled = true;
                })
            );
            DragDropManager.AddDragOverHandler(
                this.FolderListBox,
                new DragEventHandler(OnFolderListDragOver));
        }

        private static void OnFolderListDragOver(object sender, DragEventArgs args)
        {
            // Starts false, so a payload without file paths, or with only null entries, gets
            // DragDropEffects.None.
            var allDirectories = false;
            if (args.Data is DataObject data && data.ContainsFileDropList())
            {
                foreach (var path in data.GetFileDropList().Cast<string>())
                {
                    if (path is not null)
                    {
                        // Reassigned for each path, and the first non-directory ends the loop; for
                        // example, two folders followed by a file leave it false and forbid the
                        // drop.
                        allDirectories = (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
                        if (!allDirectories)
                        {
                            break;
                        }
                    }
                }
            }
            args.Effects = allDirectories ? DragDropEffects.Copy : DragDropEffects.None;
            args.Handled = true;
        }

        private void RemoveSelectedFolders()
        {
            // The loop ends only when removing items from Folders leaves the list box selection
            // empty; SelectedItem is read again on each pass.
            while (this.FolderListBox.SelectedItems.Count > 0)
            {
                var folder = this.FolderListBox.SelectedItem as ProjectFolder;
                if (folder is not null)
                {
                    this.GetViewModel().Folders.Remove(folder);
                }
            }
        }

        private void RemoveCheckedFolders()
        {
            // Checked folders are gathered first so that Folders is not changed while Items is
            // being enumerated.
            var checkedFolders = new List<ProjectFolder>();
            foreach (var obj in this.FolderListBox.Items)
            {
                var folder = obj as ProjectFolder;
                if (folder is not null && folder.IsChecked)
                {
                    checkedFolders.Add(folder);
                }
            }

            foreach (var folder in checkedFolders)
            {
                this.GetViewModel().Folders.Remove(folder);
            }
        }
        #endregion Constructors

        #region Methods

        private void RemoveSelectedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveSelectedFolders();
        }

        private void RemoveCheckedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveCheckedFolders();
        }
        #endregion Methods
    }
}
