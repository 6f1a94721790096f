/*
 * A dialog that closes in response to a DialogCloseMessage sent through the weak-reference
 * messenger, and refuses to close while its ImportViewModel is importing. It registers for the
 * message when constructed and unregisters everything once the window has closed. DataContext must
 * be an ImportViewModel, or the casts throw.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.ComponentModel;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for BrowseDialog.xaml
    /// </summary>
    public partial class MessageClosingDialog : ViewBase
    {
        public MessageClosingDialog()
        {
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<DialogCloseMessage>(this, OnDialogCloseMessage);
        }

        private ImportViewModel GetViewModel()
        {
            return (ImportViewModel)DataContext;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (GetViewModel().IsImporting)
            {
                GetViewModel().fah();
                // Cancelling keeps the window open for as long as the import runs; fah is called
                // on the view model first.
                e.Cancel = true;
            }
        }
        private void Window_Closed(object? sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
        private void OnDialogCloseMessage(object recipient, DialogCloseMessage message)
        {
            // Messages meant for another view model are ignored, so several dialogs can share the
            // default messenger.
            if (message.crc() != DataContext)
            {
                return;
            }

            // Only a message whose flv equals this lookup string sets DialogResult to true, which
            // closes the modal dialog; any other value leaves it open.
            if (message.flv == StringLookup.chd(-492076055))
            {
                DialogResult = true;
            }

        }
    }
}
