/*
 * Edits a deep copy of the current project so that changes can be dropped. An exclusion that is
 * passed in is added to the copy unless an equal one is already there. OK makes the copy the
 * current project and keeps it dirty if it was dirty or was changed. Closing without OK asks for
 * confirmation when the copy differs from the current project.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class ProjectSettingsWindow : DialogWindowBase
{
    private readonly Project _projectCopy;
    private readonly string _initialTab;

    // We aren't guaranteed the instance can be added to a list so equality in this sense is when a copy is made, it's compared using the Equals
    public ProjectSettingsWindow(bool resetProject, string initialTab = null, Exclusion exclusion = null)
    {
        _initialTab = initialTab;
        InitializeComponent();
        // All edits go to this copy; Project.Instance stays unchanged until OK.
        _projectCopy = Project.Instance.DeepCopy();
        if (resetProject)
        {
            _projectCopy.ResetProject();
        }

        // IsEqualTo decides whether an exclusion is a duplicate, so an exclusion equal to an
        // existing one is not added again.
        if (exclusion != null && !_projectCopy.Exclusions.Any(e => e.IsEqualTo(exclusion)))
        {
            _projectCopy.Exclusions.Add(exclusion);
        }

        DataContext = new ProjectOptionsViewModel(_projectCopy);
    }

    private void Window_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(_initialTab))
        {
            foreach (var item in SettingsTabControl.Items)
            {
                // Tabs are matched by string Tag, ignoring case; if no tab matches, the default
                // selection stays.
                if (item is RadTabItem tabItem && tabItem.Tag is string tag &&
                    tag.Equals(_initialTab, StringComparison.OrdinalIgnoreCase))
                {
                    SettingsTabControl.SelectedItem = tabItem;
                    return;
                }
            }
        }
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // Both values must be read before the swap, because after it Instance is the copy itself.
        // For example, a clean project whose copy was edited gives false or true, which is true.
        bool wasDirty = Project.Instance.IsDirty;
        bool wasChanged = !Project.Instance.Equals(_projectCopy);
        Project.Instance = _projectCopy;
        Project.Instance.IsDirty = wasDirty || wasChanged;
        Project.Instance.ToggleIsDirty();
        DialogResult = true;
    }

    private void Window_OnClosing(object sender, CancelEventArgs e)
    {
        // After OK, Project.Instance is the copy itself, so this check finds no difference and
        // does not prompt.
        if (DialogResult == false && !Project.Instance.Equals(_projectCopy))
        {
            if (!ErrorFallback.QueryBoxOnWindowHost(DialogStrings.UnsavedChangesCloseConfirm, null))
            {
                // Declining the confirmation keeps the window open.
                e.Cancel = true;
            }
        }
    }
}
