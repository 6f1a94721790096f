/*
 * Code-behind for the filter settings window. It listens on the weak-reference messenger for
 * notifications from its own view model and turns the OK message into a true dialog result. It
 * also blocks closing while an import is running.
 */
using System;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;

using PermissionsReporter.Model;

using Microsoft.Toolkit.Mvvm.Messaging.Messages;

using GlobalStrings = PermissionsReporter.CoreStd.Utility.GlobalStrings;

namespace Permissions.Views
{
    /// <summary>
    /// Interaction logic for FilterWindow.xaml.
    /// </summary>
    public sealed partial class FilterSettingsWindow : Window
    {
        public FilterSettingsWindow()
        {
            InitializeComponent();
            // Paired with UnregisterAll in Window_Closed.
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, this.HandleMessages);
        }

        /// <summary>
        /// A direct cast, so a DataContext of any other type throws here.
        /// </summary>
        private ImportDataViewModel TypedDataContext => (ImportDataViewModel)this.DataContext;

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.TypedDataContext.IsImporting)
            {
                this.TypedDataContext.CancelImport();

                // The close is vetoed while importing. The import is asked to cancel, and the user
                // has to close the window again.
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private void HandleMessages(object recipient, NotificationMessage m)
        {
            // process messages from given 'sender'
            if ((object)m.Sender != this.DataContext)
                return;

            // track successful filter window execution so that caller can decide to apply filter or to clear existing
            if (m.Notification == GlobalStrings.FilterWindowOkClickedMessage)
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true.
                this.DialogResult = true;
            }
        }
    }
}
