/*
 * Dialog view model for editing one Exclusion, which is either a folder-path rule or a folder-name
 * rule, and both kinds share a single PathOrName value. Two boolean properties act as a radio pair
 * over the exclusion's type, and two text properties show the shared value only for the active
 * type and return empty for the other. Changing the type raises change notifications for both
 * flags and both texts so bound controls refresh together. Save sets the window's DialogResult,
 * Browse opens a folder picker that writes into the path text, and Help opens a help link.
 */
using System;
using System.Runtime.Versioning;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;
using Views;

public sealed class ExclusionViewModel : ViewModelBase
{
    readonly PermissionsReporter.Model.Exclusion m_Exclusion;
    RelayCommand<Window> m_SaveCommand;
    RelayCommand m_BrowseCommand;
    RelayCommand m_HelpCommand;

    public ExclusionViewModel(Exclusion exclusion)
    {
        m_Exclusion = exclusion;
        SaveCommand = new RelayCommand<Window>(CloseWithOk);
        BrowseCommand = new RelayCommand(OnBrowse);
        HelpCommand = new RelayCommand(() => HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401205339)));
    }

    public bool ExcludePath
    {
        get
        {
            return m_Exclusion.Type ==
                Exclusion.ExclusionType.FolderPath;
        }
        set
        {
            // Setting the flag that already matches the current type does nothing and raises no
            // notifications.
            if ((value &&
                m_Exclusion.Type == Exclusion.ExclusionType.FolderPath) ||
                (!value &&
                    m_Exclusion.Type == Exclusion.ExclusionType.FolderName))
            {
                return;
            }

            // Setting false switches to the other type, so false on one flag has the same effect
            // as true on the other.
            m_Exclusion.Type = value ?
                Exclusion.ExclusionType.FolderPath :
                Exclusion.ExclusionType.FolderName;
            OnPropertyChanged(ResourceStringLoader.GetString(401190831));
            OnPropertyChanged(ResourceStringLoader.GetString(401190809));
            // Both texts are announced again because each getter depends on the type.
            OnPropertyChanged(nameof(ExclusionByPath));
            OnPropertyChanged(nameof(ExclusionByName));
        }
    }

    public bool ExcludeFolderName
    {
        get
        {
            return m_Exclusion.Type ==
                Exclusion.ExclusionType.FolderName;
        }
        set
        {
            // Mirrors the ExcludePath setter: an unchanged type returns early and no notifications
            // are raised.
            if ((value &&
                m_Exclusion.Type == Exclusion.ExclusionType.FolderName) ||
                (!value &&
                    m_Exclusion.Type == Exclusion.ExclusionType.FolderPath))
            {
                return;
            }

            m_Exclusion.Type = value ?
                Exclusion.ExclusionType.FolderName :
                Exclusion.ExclusionType.FolderPath;
            OnPropertyChanged(ResourceStringLoader.GetString(401190809));
            OnPropertyChanged(ResourceStringLoader.GetString(401190831));
            OnPropertyChanged(nameof(ExclusionByPath));
            OnPropertyChanged(nameof(ExclusionByName));
        }
    }

    public string ExclusionByPath
    {
        get
        {
            // Returns empty while the exclusion is by name, so the path box does not show a folder
            // name.
            if (ExcludePath == false)
            {
                return string.Empty;
            }

            return m_Exclusion.PathOrName;
        }
        set
        {
            if (m_Exclusion.PathOrName != value)
            {
                // The stored text is trimmed, and because both text properties write the same
                // PathOrName, a value set here also shows in the other text once the type
                // switches.
                m_Exclusion.PathOrName = value.Trim();
                OnPropertyChanged(ResourceStringLoader.GetString(401190513));
                OnPropertyChanged(nameof(ExclusionByPath));
            }
        }
    }

    public string ExclusionByName
    {
        get
        {
            // Returns empty while the exclusion is by path, so the name box does not show a path.
            if (ExcludeFolderName == false)
            {
                return string.Empty;
            }

            return m_Exclusion.PathOrName;
        }
        set
        {
            if (m_Exclusion.PathOrName != value)
            {
                m_Exclusion.PathOrName = value.Trim();
                OnPropertyChanged(ResourceStringLoader.GetString(401190511));
                OnPropertyChanged(nameof(ExclusionByName));
            }
        }
    }

    public PermissionsReporter.Model.Exclusion.ExclusionOperator
        ExclusionOperator
    {
        get
        {
            return m_Exclusion.ExclusionOp;
        }
        set
        {
            // Notifies only on a real change of the operator.
            if (m_Exclusion.ExclusionOp != value)
            {
                m_Exclusion.ExclusionOp = value;
                OnPropertyChanged(ResourceStringLoader.GetString(401190469));
            }
        }
    }

    public RelayCommand<Window> SaveCommand
    {
        get
        {
            return m_SaveCommand;
        }
        set
        {
            m_SaveCommand = value;
        }
    }

    public RelayCommand BrowseCommand
    {
        get
        {
            return m_BrowseCommand;
        }
        set
        {
            m_BrowseCommand = value;
        }
    }

    public RelayCommand HelpCommand
    {
        get
        {
            return m_HelpCommand;
        }
        set
        {
            m_HelpCommand = value;
        }
    }

    /// <summary>
    /// Setting DialogResult to true closes the window shown with ShowDialog with a positive result;
    /// a null window is ignored.
    /// </summary>
    static public void CloseWithOk(Window window)
    {
        if (window is not null)
        {
            window.DialogResult = true;
        }
    }

    /// <summary>
    /// Any exception from browsing is shown through the dialog service, resolved from the app host
    /// at that point; if no service is registered, the error is not shown.
    /// </summary>
    void OnBrowse()
    {
        try
        {
            BrowseFolder();
        }
        catch (Exception ex)
        {
            IDialogService dialogService = AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>();
            dialogService?.ShowError(ResourceStringLoader.GetString(401190461) + ex.Message, null);
        }
    }

    public void BrowseFolder()
    {
        OpenFolderDialog openFolderDialog = new OpenFolderDialog()
        {
            Title = ExclusionStrings.SelectFolderTitle
        };
        // The current path seeds the picker only when it is non-empty, not a UNC path, and
        // reported as existing by PathCommon.GetFileExistsLong.
        if (!string.IsNullOrEmpty(ExclusionByPath) &&
            PathCommon.IsPathUnc(ExclusionByPath) == false &&
            PathCommon.GetFileExistsLong(ExclusionByPath))
        {
            openFolderDialog.InitialDirectory = ExclusionByPath;
        }

        if (openFolderDialog.ShowDialog() == true)
        {
            // Goes through the ExclusionByPath setter, so the chosen folder is trimmed and change
            // notifications are raised.
            ExclusionByPath = openFolderDialog.FolderName;
        }
    }
}
