using PermissionsReporter.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class FolderSelectionDialog : ViewBase, System.Windows.Markup.IComponentConnector
{
    internal RadButton ScanButton;
    internal RadButton StopButton;
    internal RadButton AddButton;
    internal RadButton RemoveButton;
    internal RadButton MoveUpButton;
    internal RadButton MoveDownButton;
    internal RadListBox FolderList;
    internal RadButton ExportButton;
    bool _contentLoaded;

    public FolderSelectionDialog(string folderPath = null)
    {
        InitializeComponent();
        base.DataContext = new ca(folderPath);
    }

    private ca GetViewModel()
    {
        return (ca)base.DataContext;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        base.DialogResult = true;
    }

    private void OnHelpClick(object sender, RoutedEventArgs e)
    {
        HelpLauncher.crr(StringLookup.chd(-492084524));
    }

    private async void OnScanClick(object sender, RoutedEventArgs e)
    {
        try
        {
            await GetViewModel().ahk();
        }
        catch (Exception ex)
        {
            if (!(ex is OperationCanceledException))
            {
                DialogService.cga(ex.GetFullMessage(), this);
            }
        }
    }

    private void OnAddClick(object sender, RoutedEventArgs e)
    {
        try
        {
            GetViewModel().ahm();
        }
        catch (Exception ex)
        {
            DialogService.cga(ex.GetFullMessage(), this);
        }
    }

    private void OnRemoveClick(object sender, RoutedEventArgs e)
    {
        try
        {
            GetViewModel().ahl();
        }
        catch (Exception ex)
        {
            DialogService.cga(ex.Message, this);
        }
    }

    public IEnumerable<string> GetSelectedFolders()
    {
        try
        {
            return GetViewModel().aho();
        }
        catch (Exception ex)
        {
            DialogService.cga(ex.Message, this);
            return Array.Empty<string>();
        }
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
        if (GetViewModel().IsDiscoveringShares)
        {
            DialogService.cga(StringLookup.chd(-492075086), this);
            e.Cancel = true;
        }
    }

    private void OnExportClick(object sender, RoutedEventArgs e)
    {
        try
        {
            GetViewModel().ahn();
        }
        catch (Exception ex)
        {
            DialogService.cga(ex.Message, this);
        }
    }

    private void OnRecentFolderClick(object sender, RadRoutedEventArgs e)
    {
        if (e.OriginalSource is RadMenuItem menuItem)
        {
            string folderPath = menuItem.DataContext.ToString();
            if (!string.IsNullOrEmpty(folderPath))
            {
                GetViewModel().FolderPath = folderPath;
            }
        }
    }

    private void OnStopClick(object sender, RoutedEventArgs e)
    {
        GetViewModel().ahj();
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocator = new(StringLookup.chd(-492075498), UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
    }
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.5.0")]
    internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }
}
