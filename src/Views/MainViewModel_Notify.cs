/*
 * Handles help links, filter creation from principal statistics and navigation presets, clipboard
 * copying, project open and save, and the filter-summary toggles. The filter handlers replace
 * FilterManager's filter and then open the editor. Failures other than OutOfMemoryException are
 * reported through the optional dialog service.
 */
using System;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

// ReSharper disable StringLiteralTypo

namespace Views;

public sealed partial class MainViewModel
{
    public static void OpenGettingStarted()
    {
        HelpLauncher.ShowTopic("GettingStarted");
    }

    public static void OpenHelpSearch()
    {
        HelpLauncher.ShowSearch();
    }

    public static void OpenHelpContents()
    {
        HelpLauncher.ShowContents();
    }

    private static void CommandLineHelp()
    {
        HelpLauncher.ShowTopic("index#command-line-operation--options");
    }

    private static void FilterHelp()
    {
        HelpLauncher.ShowTopic("index#filters");
    }

    /// <summary>
    /// Edit a Scan Results filter rule.
    /// </summary>
    /// <param name="principalStat">Selected principal stat.</param>
    private void HandleApplyPrincipalStatFilter(PrincipalStatFilter? principalStat)
    {
        // A null stat or a running scan returns before the license check, so no license error
        // appears in those cases.
        if (principalStat is null || IsRunning)
        {
            return;
        }

        if (!EnsureFeatureLicensed("Filters"))
            return;

        try
        {
            // The mapped rule group replaces FilterManager's filter but is not pushed into
            // ReportContext here; HandleCommandEditFilter only shows the editor with it.
            var filterRuleGroup = StatFilterMapper.CreateScanFilterRuleGroup(principalStat);

            FilterManager.Instance.SetFilter(filterRuleGroup);

            HandleCommandEditFilter();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            Dialogs?.ShowError(string.Format(DialogStrings.FilterFromStatFailed, exception.Message), null);
        }
    }

    /// <summary>
    /// Edit a Scan Results filter rule.
    /// </summary>
    /// <param name="preset">Selected navigation preset.</param>
    private void HandleApplyNavigationPresetFilter(NavigationPreset? preset)
    {
        if (preset is null || IsRunning)
        {
            return;
        }

        if (!EnsureFeatureLicensed("Filters"))
            return;

        try
        {
            // The preset is mapped by its Name alone.
            var filterRuleGroup = PresetFilterMapper.CreateScanFilterRuleGroup(preset.Name);
            FilterManager.Instance.SetFilter(filterRuleGroup);
            HandleCommandEditFilter();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            Dialogs?.ShowError(string.Format(DialogStrings.FilterFromPresetFailed, exception.Message), null);
        }
    }

    private static void CopyPrincipalDetailsToClipboard(PrincipalDetailsItem? details)
    {
        if (details is null)
            return;

        try
        {
            // WPF's Clipboard.SetText can throw when the clipboard cannot be opened. That failure
            // is reported as an error dialog.
            Clipboard.SetText(details.FormattedDetailsText);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            Dialogs?.ShowError(string.Format(DialogStrings.ClipboardCopyFailed, exception.Message), null);
        }
    }

    /// <summary>
    /// Exceptions from loading propagate, and OpenProject catches them.
    /// </summary>
    public void LoadProjectFile(string filePath)
    {
        Project.Instance.LoadProject(filePath);
        Rebind();
    }

    /// <summary>
    /// A null or empty path prompts with an open-file dialog. If that dialog is cancelled the path
    /// stays empty and the method returns.
    /// </summary>
    public void OpenProject(string? filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = ".scn",
                Filter = GlobalStrings.ProjectFileFilter
            };

            var result = dlg.ShowDialog();

            if (result == true && !string.IsNullOrEmpty(dlg.FileName))
            {
                filePath = dlg.FileName;
            }
        }

        if (string.IsNullOrWhiteSpace(filePath))
            return;

        try
        {
            LoadProjectFile(filePath);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A file that fails to load is removed from the project history, and then the error is
            // shown.
            ProjectHistory.Instance.Remove(filePath);
            Dialogs?.ShowError(string.Format(DialogStrings.ProjectLoadFailed, GlobalStrings.ApplicationName, ex.Message), null);
        }
    }

    /// <summary>
    /// Save the project.
    /// </summary>
    /// <param name="saveAs">True to save project under a different name.</param>
    public void SaveProject(bool saveAs)
    {
        try
        {
            var filePath = Project.Instance.ProjectPath;
            if (string.IsNullOrEmpty(Project.Instance.ProjectPath) || saveAs)
            {
                // Suggests Project1.scn for Save As or when there is no last-used project;
                // otherwise it suggests the last-used project's file name. For example, a
                // last-used ...\Audit.scn gives Audit.scn when saving a project that has no path
                // yet.
                var initial = string.IsNullOrEmpty(SettingsStore2.LastUsedProject) | saveAs
                                 ? "Project1.scn"
                                 : Path.GetFileName(SettingsStore2.LastUsedProject)!;
                var dlg = new SaveFileDialog
                {
                    FileName = initial,
                    DefaultExt = ".scn",
                    Filter = GlobalStrings.ProjectFileFilter
                };

                // Show save file dialog box
                filePath = string.Empty;
                var result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true && !string.IsNullOrEmpty(dlg.FileName))
                {
                    // Save project document
                    filePath = dlg.FileName;
                }
            }

            // An empty path means the dialog was cancelled, and nothing is saved. After a save,
            // the title, history and dirty bindings refresh and other views receive a ProjectSetup
            // message.
            if (!string.IsNullOrEmpty(filePath))
            {
                Project.Instance.SaveProject(filePath);

                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(ObservableProjectPathHistory));
                OnPropertyChanged(nameof(IsProjectDirty));
                OnPropertyChanged(nameof(IsProjectDirtyAndIdle));

                WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ProjectSetup"));
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Dialogs?.ShowError(string.Format(DialogStrings.ProjectSaveFailed, ex.Message), null);
        }
    }

    public void HideFilePermissionsFilterSummary()
    {
        SettingsStore2.ShowPermissionsReportFilterSummary = false;
        OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
        OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
    }

    /// <summary>
    /// Flips the persisted setting and raises the boolean and its Visibility twin;
    /// HideShareFilterSummary forces it to false.
    /// </summary>
    public void ToggleShareFilterSummary()
    {
        SettingsStore2.ShowShareFilterSummary = !IsSharePermissionsReportFilterSummary;
        OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
        OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
    }

    public void HideShareFilterSummary()
    {
        SettingsStore2.ShowShareFilterSummary = false;
        OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
        OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
    }

    public static void OpenProductWebsite()
    {
        if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsite))
            ErrorFallback.ShowUnableToLaunchBrowserError();
    }

    public void SelectView(string? selectedValue)
    {
        if (selectedValue is null)
            return;

        ViewNavigator.Instance.SelectView(selectedValue);
    }

    /// <summary>
    /// Re-raises all five view-selection flags together whenever a NavigationMessage arrives.
    /// </summary>
    private void RaiseViewSelectionChanged()
    {
        OnPropertyChanged(nameof(IsFolderViewSelected));
        OnPropertyChanged(nameof(IsFileViewSelected));
        OnPropertyChanged(nameof(IsPrincipalViewSelected));
        OnPropertyChanged(nameof(IsFileOwnerViewSelected));
        OnPropertyChanged(nameof(IsShareViewSelected));
    }
}
