/*
 * Runs a Telerik wizard dialog over a ComparisonViewModel taken from DataContext. Before a page
 * change, the Selection-changing handler can veto the move. After the change, the
 * Selection-changed handler calls PrepareComparison, calls PrepareResults or sets IsCancelled,
 * depending on which pages are involved. A DialogCloseMessage from this wizard's own view model
 * naming CompareResults makes both result grids rebind. Closing the window also sets IsCancelled,
 * and unloading drops the message subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Runtime.InteropServices;
using Telerik.Windows.Controls;

namespace Views
{
    [Guid("2C9228C1-9036-4D15-8B05-93A061E86751")]
    public sealed partial class ComparisonWizard : ViewBase
    {
        public ComparisonWizard()
        {
            InitializeComponent();
            SetupWindowActions();

            // Messages whose sender is not this window's DataContext are ignored, so only this
            // wizard's own view model can trigger a refresh.
            WeakReferenceMessenger.Default.Register<DialogCloseMessage>(this, (r, m) =>
            {
                if (m.GetSender() != DataContext)
                {
                    return;
                }

                // The property name is compared without regard to case, so "compareresults" also
                // matches.
                if (m.PropertyName.ToLower()==nameof(ComparisonViewModel.CompareResults).ToLower())
                {
                    // Force Grid Refresh

                    CompareResultsGrid.ItemsSource=null;
                    // Setting the same collection instance again would not count as a change of
                    // the dependency property. Clearing ItemsSource to null first makes the grid
                    // rebuild its rows.
                    CompareResultsGrid.ItemsSource=((ComparisonViewModel)DataContext).CompareResults;

                    // The statistics grid uses the same null-then-reassign step.
                    CompareStatsGrid.ItemsSource=null;
                    CompareStatsGrid.ItemsSource=((ComparisonViewModel)DataContext).CompareStats;
                }

            });

        }

        /// <summary>
        /// The cast runs on every access, so it throws if DataContext holds any other type.
        /// </summary>
        ComparisonViewModel ComparisonViewModel
        {
            get
            {
                return ((ComparisonViewModel)DataContext);
            }
        }

        /// <summary>
        /// Runs after the page has changed. Start to Confirm prepares the comparison. Any move onto
        /// Import prepares results. Import back to Confirm, or Confirm to anything but Import, sets
        /// IsCancelled.
        /// </summary>
        private void WizardSelectionChanged(object sender, Telerik.Windows.Controls.SelectedPageChangedEventArgs e)
        {
            if (e.NewPage == ConfirmPage)
            {
                if (e.OldPage==StartPage)
                {
                    ComparisonViewModel.PrepareComparison(true);

                } else if (e.OldPage==ImportPage)
                {
                    ComparisonViewModel.IsCancelled=true;
                }
            } else
            {
                if (e.NewPage==ImportPage)
                {
                    ComparisonViewModel.PrepareResults(true);
                } else if(e.OldPage==ConfirmPage)
                {
                    ComparisonViewModel.IsCancelled=true;
                }
            }

        }

        private void Wizard_Cancel(object sender, NavigationButtonsEventArgs e)
        {
            DialogResult=false;
        }

        /// <summary>
        /// Runs before the page changes; setting e.Cancel keeps the wizard on its current page.
        /// </summary>
        private void Wizard_SelectionChanging(object sender, Telerik.Windows.Controls.SelectedPageChangingEventArgs e)
        {
            if (e.NewPage==ConfirmPage)
            {

                // Entering Confirm needs the filter selection to pass validation; the error text
                // asks for at least two filter files.
                if (! ComparisonViewModel.ValidateLoadFilters())
                {
                    DialogService.ErrorBox("Please choose at least two filter files to load.", this);
                    e.Cancel =true;
                    return;
                }
            } else if (e.OldPage==ConfirmPage && e.NewPage==ImportPage)
            {
                // Moving forward from Confirm to Import is blocked until the view model reports
                // the import as complete.
                if (!ComparisonViewModel.IsDataImportComplete)
                {
                    e.Cancel =true;
                }
            }
        }


        private void Wizard_Finish(object sender, NavigationButtonsEventArgs e)
        {
            DialogResult=false;
        }

        private void EditorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close path sets IsCancelled, including closes started by Finish or Cancel.
            ComparisonViewModel.IsCancelled=true;

        }


        // Message Receiver

        private void EditorWindow_Unloaded(object sender, EventArgs e)
        {
            // Removes the DialogCloseMessage handler registered in the constructor.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
