/*
 * Hosts a wizard whose DataContext must be a ReportComparisonViewModel, and drives report import
 * and comparison as the user moves between pages. Going from the first page to the selection page
 * imports reports. Entering the review page starts the comparison. Leaving those steps, or closing
 * the window, flags the view model as cancelled. A messenger registration refreshes the result
 * grid when this window's own view model sends a refresh notification. Closing the window removes
 * that registration. Escape also closes the window.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using Telerik.Windows.Controls;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.ViewModel;

namespace Permissions.Views
{
    [Guid("2C9228C1-9036-4D15-8B05-93A061E86751")]
    public sealed partial class ImportWizardWindow : Window
    {
        public ImportWizardWindow()
        {
            this.InitializeComponent();
            Closed += OnWindowClosed;
            Closing += OnWindowClosing;
            this.PreviewKeyDown += OnWindowPreviewKeyDown;
            // The registration is removed again by UnregisterAll in OnWindowClosed.
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, OnCompareFoldersNotificationMessageReceived);
        }

        private ReportComparisonViewModel GetCompareReportWizardViewModel()
        {
            // A DataContext of another type throws InvalidCastException here.
            return (ReportComparisonViewModel)DataContext;
        }

        private void OnWindowClosed(object? sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private void OnWindowClosing(object? sender, CancelEventArgs e)
        {
            // Every close path passes here, including Escape and setting DialogResult, so the view
            // model is always flagged cancelled.
            GetCompareReportWizardViewModel().IsCancelled = true;
        }

        private void wizard_SelectionChanged(object? sender, SelectedPageChangedEventArgs e)
        {
            if (e.NewPage == SelectionPage)
            {
                if (e.OldPage == FirstPage)
                {
                    GetCompareReportWizardViewModel().ImportReports(true);
                    return;
                }

                // Stepping back from review to selection cancels the comparison that entering
                // review started.
                if (e.OldPage == ReviewPage)
                {
                    GetCompareReportWizardViewModel().IsCancelled = true;
                    return;
                }
            }
            else
            {
                if (e.NewPage == ReviewPage)
                {
                    GetCompareReportWizardViewModel().StartComparison(true);
                    return;
                }

                // Leaving the selection page for any page other than review cancels the import
                // begun on entering selection.
                if (e.OldPage == SelectionPage)
                {
                    GetCompareReportWizardViewModel().IsCancelled = true;
                    return;
                }
            }
        }

        private void wizard_Cancel(object? sender, NavigationButtonsEventArgs e)
        {
            DialogResult = false;
        }

        private void wizard_SelectionChanging(object? sender, SelectedPageChangingEventArgs e)
        {
            if (e.NewPage == SelectionPage)
            {
                // An error dialog is shown and the wizard stays on its current page when
                // CanCompare reports false.
                if (!GetCompareReportWizardViewModel().CanCompare())
                {
                    Dialogs2.ShowError(StringTable.FoldersNotComparedErrorMessage, this);

                    e.Cancel = true;
                }
            }
            else if (e.OldPage == SelectionPage && e.NewPage == ReviewPage)
            {
                //Cancel if we are in the middle of an import process.
                if (!GetCompareReportWizardViewModel().IsDataImportComplete)
                {
                    e.Cancel = true;
                }
            }

        }

        private void wizard_Finish(object? sender, NavigationButtonsEventArgs e)
        {
            DialogResult = false;
        }

        private void OnWindowPreviewKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void OnCompareFoldersNotificationMessageReceived(object recipient, NotificationMessage message)
        {
            // Messages from other view models are ignored, so only this window's grid refreshes.
            if (!ReferenceEquals(message.Sender, DataContext))
            {
                return;
            }

            // The notification is lowercased before matching, so the sender's casing does not
            // matter as long as the constant is lowercase.
            if (message.Notification.ToLower() == StringTable.RefreshCompareResultsGridNotification)
            {
                // Clearing ItemsSource first forces the grid to rebind, even when CompareResults
                // returns the same collection instance.
                CompareGrid.ItemsSource = null;
                CompareGrid.ItemsSource = GetCompareReportWizardViewModel().CompareResults;
            }
        }
    }
}
