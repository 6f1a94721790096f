/*
 * Code-behind for a folder list that accepts folders dragged in from the file system and removes
 * folders from a ProjectSettingsViewModel. The drag-over handler decides whether a drop is
 * allowed, and the drop handler passes each path to the view model. Two buttons remove either the
 * selected folders or the checked ones. The view model is read from DataContext each time it is
 * used, so DataContext must be a ProjectSettingsViewModel by then.
 */
using System.Collections.Generic;
using PermissionsReporter.Model;
using Telerik.Windows.DragDrop;
using System.Windows;
using System.IO;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Views;

/// <summary>
/// Interaction logic for FolderListControl.xaml
/// </summary>
public partial class FolderListControl
{
    public FolderListControl()
    {
        InitializeComponent();
        Setup();
    }

    private ProjectSettingsViewModel ViewModel => (ProjectSettingsViewModel)DataContext;

    private void Setup()
    {
        DragDropManager.AddDropHandler(FolderList, FolderListBoxDrop);
        DragDropManager.AddDragOverHandler(FolderList, (_, e) =>
        {
            bool handle = false;
            if (e.Data is DataObject data && data.ContainsFileDropList())
            {
                foreach (string file in data.GetFileDropList() ?? [])
                {
                    if(file is not null)
                    {
                        // Each non-null path must be a directory. The first non-directory stops
                        // the scan and refuses the drop, and an empty list also leaves the drop
                        // refused.
                        handle = (File.GetAttributes(file) & FileAttributes.Directory) == FileAttributes.Directory;
                        if (!handle)
                            break;
                    }
                }
            }
            e.Effects = handle ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        });
    }

    private void FolderListBoxDrop(object e, DragEventArgs args)
    {
        if (args.Data is DataObject data && data.ContainsFileDropList())
        {
            foreach (string file in data.GetFileDropList() ?? [])
            {
                if (file is not null)
                {
                    // Every dropped path goes to AddFolder as it is, because the directory check
                    // runs only during drag-over.
                    ViewModel.AddFolder(file);
                }
            }
        }
        args.Handled = true;
    }

    private void RemoveButton_OnClick(object e, RoutedEventArgs args)
    {
        RemoveSelected();
    }


    private void RemoveSelected()
    {
        while (FolderList.SelectedItems.Count > 0)
        {
            if (FolderList.SelectedItem is ProjectFolder projectFolder)
            {
                ViewModel.Folders.Remove(projectFolder);
            }
        }
    }

    private void RemoveCheckedButton_OnClick(object e, RoutedEventArgs args)
    {
        RemoveCheckedFolders();
    }

    private void RemoveCheckedFolders()
    {
        // Checked items are gathered first so that Folders is not changed while FolderList.Items
        // is being enumerated.
        var itemsToRemove = new List<ProjectFolder>();
        foreach (var item in FolderList.Items)
        {
            if (item is ProjectFolder projectFolder && projectFolder.IsChecked)
            {
                itemsToRemove.Add(projectFolder);
            }
        }

        foreach (var item in itemsToRemove)
        {
            ViewModel.Folders.Remove(item);
        }
    }
}
