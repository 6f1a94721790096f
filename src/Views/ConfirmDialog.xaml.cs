/*
 * Hosts a confirmation window whose data context is a view model built from the constructor flag.
 * It sets DialogResult to true when a messenger message carrying that view model has the matching
 * tag, and it unregisters when the window closes.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Windows;

namespace Views
{
    public sealed partial class ConfirmDialog : ChromeWindow
    {
        public ConfirmDialog(bool v = false)
        {
            InitializeComponent();
            WeakReferenceMessenger.Default.Register<TaggedValue>(this, (o, m) =>
            {
                // This is a reference check, so messages from any other dialog's view model are
                // ignored.
                if (m.GetPayload() != DataContext)
                    return;
                if (m.Tag == ResourceStringLoader.GetString(401198551))
                    DialogResult = true;
            });
            DataContext = new LicenseViewModel(v);
        }

        private void OnWindowClosed(object? sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
