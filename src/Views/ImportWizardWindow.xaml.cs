/*
 * Drives a multi-page import wizard through its page events and works on the ImportWizardViewModel
 * held in DataContext. The changing handler blocks entry to the review page while the import data
 * is invalid. It also blocks the move from review to results until the import completes. The
 * changed handler then starts the import, starts the comparison or sets IsCancelled, depending on
 * which page is left and which is entered. A CloseRequestMessage registration on the default weak
 * messenger lasts from construction until the window closes, and a matching message rebinds the
 * results and stats grids.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Telerik.Windows.Controls;

namespace Views;

[Guid("2C9228C1-9036-4D15-8B05-93A061E86751")]
public sealed partial class ImportWizardWindow : ReporterWindowBase {
    public ImportWizardWindow()
    {
        InitializeComponent();
        InitializeWindow();
        WeakReferenceMessenger.Default.Register<CloseRequestMessage>(this, OnMessageReceived);
    }

    private ImportWizardViewModel GetViewModel()
    {
        // This is a hard cast. A DataContext of another type throws InvalidCastException, and a
        // null one makes the caller's member access throw NullReferenceException.
        return (ImportWizardViewModel)base.DataContext;
    }

    private void OnWizardSelectionChanged(object sender, SelectedPageChangedEventArgs e)
    {
        // Arriving at review from the source page starts the import. Coming back to review from
        // results only sets IsCancelled.
        if (e.NewPage == ReviewPage)
        {
            if (e.OldPage == SourcePage)
            {
                GetViewModel().StartDataImport(true);
            } else if (e.OldPage == ResultsPage)
            {
                GetViewModel().IsCancelled = true;
            }
        } else if (e.NewPage == ResultsPage)
        {
            GetViewModel().StartCompare(true);
        } else if (e.OldPage == ReviewPage)
        {
            GetViewModel().IsCancelled = true;
        }
    }

    private void OnWizardCancel(object sender, NavigationButtonsEventArgs e)
    {
        base.DialogResult = false;
    }

    private void OnWizardSelectionChanging(object sender, SelectedPageChangingEventArgs e)
    {
        if (e.NewPage == ReviewPage)
        {
            if (!GetViewModel().IsImportDataValid())
            {
                MessageDisplay.ShowMessage(ResourceStrings.GetString(1540906894), this);
                e.Cancel = true;
            }
        } else if (e.OldPage == ReviewPage && e.NewPage == ResultsPage && !GetViewModel().IsDataImportComplete)
        {
            e.Cancel = true;
        }
    }

    private void OnWizardFinish(object sender, NavigationButtonsEventArgs e)
    {
        base.DialogResult = false;
    }

    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        GetViewModel().IsCancelled = true;
    }

    private void OnWindowClosed(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private void OnMessageReceived(object recipient, CloseRequestMessage message)
    {
        // The handler acts only on messages aimed at this window's view model whose lower-cased
        // text equals the resource string.
        if (message.GetTarget() == base.DataContext && message.Text.ToLower() == ResourceStrings.GetString(1540906217))
        {
            // Nulling ItemsSource first forces the grid to rebind even when CompareResults is
            // still the same collection instance.
            ResultsGrid.ItemsSource = null;
            ResultsGrid.ItemsSource = GetViewModel().CompareResults;
            StatsGrid.ItemsSource = null;
            StatsGrid.ItemsSource = GetViewModel().CompareStats;
        }
    }
}
