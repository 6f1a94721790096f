/*
 * A dialog that edits a deep copy of the current Project through a ProjectSettingsViewModel and
 * puts the copy in place of Project.Instance only when OK is clicked. The constructor can reset
 * the copy and add an exclusion to it. Loaded opens a tab chosen by the caller. Closing without OK
 * asks before discarding changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PermissionsReporter.Model;
using Telerik.Windows.Controls;
using PermissionsReporter.Strings;
using PermissionsReporter.Core.Extensions;

namespace Views;

/// <summary>
/// Interaction logic for ProjectEditorDialog.xaml
/// </summary>
public partial class ProjectEditorDialog : ChromeWindow
{
    private readonly Project _tempProject;
    private readonly string? _selectTabItemName;

    public ProjectEditorDialog(bool resetProject, string? selectTabItemName = null, Exclusion? addExclusionTemp = null)
    {
        _selectTabItemName = selectTabItemName;
        InitializeComponent();
        // Callers open these two tabs by the same keys: the scan filter (MainViewModel.ShowScanFilterDialog)
        // and a new exclusion (FolderNavPanel).
        ScanFilterTab.Tag = ResourceStringLoader.GetString(401187433);
        ExclusionsTab.Tag = ResourceStringLoader.GetString(401126590);
        _tempProject = Project.Instance.DeepCopy();
        if (resetProject)
            _tempProject.ResetProject();
        // The exclusion is added only if no equal one is already present, so passing an existing
        // exclusion does not duplicate it.
        if (addExclusionTemp is not null && !_tempProject.Exclusions.Any( e => e.IsEqualTo(addExclusionTemp)))
            _tempProject.Exclusions.Add(addExclusionTemp);
        DataContext = new ProjectSettingsViewModel(_tempProject);
    }

    private void LoadedHandler(object e, RoutedEventArgs args)
    {
        if(!string.IsNullOrEmpty(_selectTabItemName))
        {
            foreach (var item in TabControl.Items)
            {
                if(item is not RadTabItem tabItem)
                    continue;
                if (tabItem.Tag is string tag &&
                    tag.Equals(_selectTabItemName, StringComparison.OrdinalIgnoreCase))
                {
                    // Tabs are matched by their Tag, ignoring case. An unknown name leaves the
                    // default tab selected.
                    TabControl.SelectedItem = tabItem;
                    break;
                }
            }
        }
    }

    private void OkButton_OnClick(object e, RoutedEventArgs args)
    {
        bool dirty = Project.Instance.IsDirty;
        bool changed = !Project.Instance.Equals(_tempProject);
        Project.Instance = _tempProject;
        // The project stays dirty if it already was, or becomes dirty when the copy differs; a
        // clean project that is confirmed unchanged stays clean.
        Project.Instance.IsDirty = dirty | changed;
        Project.Instance.NotifyAllProperties();
        DialogResult = true;
    }

    private void MainDialog_OnClosing(object e, CancelEventArgs args)
    {
        // After OK, the copy is Project.Instance, so the comparison is equal and no prompt
        // appears. Answering No cancels the close.
        if (DialogResult == false && !Project.Instance.Equals(_tempProject))
        {
            if (!DialogService.ConfirmYesNo(DialogStrings.UnsavedChangesCloseConfirm, null))
            {
                args.Cancel = true;
            }
        }
    }
}
