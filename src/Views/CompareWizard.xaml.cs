/*
 * Drives a multi-page wizard window by turning page changes into calls on the ComparisonViewModel
 * that the constructor sets as DataContext. SelectionChanging blocks moves the view model reports
 * as not ready. SelectionChanged then calls StartImport or StartCompare, or sets IsCancelled,
 * depending on which page was left and which was entered. Results arrive through the default
 * WeakReferenceMessenger, and the registration made in the constructor is removed when the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Strings;
using Telerik.Windows.Controls;

namespace Views;
/// <summary>
/// Interaction logic for CompareWizard.xaml
/// </summary>
[Guid("2C9228C1-9036-4D15-8B05-93A061E86751")]
public sealed partial class CompareWizard : ChromeWindow
{
    public CompareWizard()
    {
        this.InitializeComponent();
        this.RegisterEscapeToClose();
        this.DataContext = new ComparisonViewModel();

        this.WireMessenger();
    }

    private void WireMessenger()
    {
        // Every registered wizard receives each TaggedValue, so the payload is compared by
        // reference with this window's view model and messages from other instances are dropped.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, (r, m) =>
        {
            if (!ReferenceEquals(m.GetPayload(), this.DataContext))
            {
                return;
            }

            // The view model tags the message it sends when a comparison has finished.
            if (m.Tag == "Comparison Completed.")
            {
                // Setting ItemsSource to null first makes the grid rebind even when the view model
                // hands back the same collection instance.
                this.ResultsGrid.ItemsSource = null;
                this.ResultsGrid.ItemsSource = this.ViewModel.CompareResults;
                this.StatsGrid.ItemsSource = null;
                this.StatsGrid.ItemsSource = this.ViewModel.CompareStats;
            }
        });
    }

    private ComparisonViewModel ViewModel
    {
        get { return (ComparisonViewModel)this.DataContext; }
    }

    /// <summary>
    /// Runs only after SelectionChanging has allowed the move; going from ImportPage back to
    /// PathsPage, or leaving PathsPage for any page other than ImportPage, sets IsCancelled.
    /// </summary>
    private void Wizard_SelectionChanged(object sender, SelectedPageChangedEventArgs e)
    {
        if (ReferenceEquals(e.NewPage, this.PathsPage))
        {
            if (ReferenceEquals(e.OldPage, this.IntroPage))
            {
                this.ViewModel.StartImport(true);
            }
            else if (ReferenceEquals(e.OldPage, this.ImportPage))
            {
                this.ViewModel.IsCancelled = true;
            }
        }
        else if (ReferenceEquals(e.NewPage, this.ImportPage))
        {
            this.ViewModel.StartCompare(true);
        }
        else if (ReferenceEquals(e.OldPage, this.PathsPage))
        {
            this.ViewModel.IsCancelled = true;
        }
    }

    private void Wizard_Cancel(object sender, NavigationButtonsEventArgs e)
    {
        this.DialogResult = false;
    }

    private void Wizard_Finish(object sender, NavigationButtonsEventArgs e)
    {
        this.DialogResult = false;
    }

    private void Wizard_SelectionChanging(object? sender, SelectedPageChangingEventArgs e)
    {
        if (ReferenceEquals(e.NewPage, this.PathsPage))
        {
            if (!this.ViewModel.CanCompare())
            {
                DialogService.ShowError(ValidationStrings.ReportPathsInvalid, this);
                e.Cancel = true;
            }
        }
        else if (ReferenceEquals(e.OldPage, this.PathsPage) && ReferenceEquals(e.NewPage, this.ImportPage))
        {
            // The move from PathsPage to ImportPage is held back until the view model reports
            // IsDataImportComplete, so StartCompare is not called early.
            if (!this.ViewModel.IsDataImportComplete)
            {
                e.Cancel = true;
            }
        }
    }

    private void Wizard_Closing(object? sender, CancelEventArgs e)
    {
        this.ViewModel.IsCancelled = true;
    }

    private void Wizard_Closed(object sender, EventArgs e)
    {
        // Avoid memory leaks
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
