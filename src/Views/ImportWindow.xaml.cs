using CommunityToolkit.Mvvm.Messaging;
using System;
using System.ComponentModel;
using System.Windows;

namespace Views;

/// <summary>
/// Interaction logic for ImportWindow.xaml
/// </summary>
public sealed partial class ImportWindow : ChromeWindow
{
    public ImportWindow()
    {
        InitializeComponent();

        // Only import-success messages whose payload is this window's DataContext close the dialog;
        // messages meant for other import windows are ignored.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, (_, m) =>
        {
            if (m.GetPayload() != DataContext)
                return;

            if (m.Tag == ResourceStringLoader.GetString(401198368))
            {
                DialogResult = true;
            }
        });
    }

    private ImportViewModel Vm => (ImportViewModel)DataContext;


    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Closing during an import cancels it and keeps the window open. The user has to close
        // again once IsImporting is false.
        if (Vm.IsImporting)
        {

            Vm.CancelImport();
            e.Cancel = true;
        }
    }


    private void Window_Closed(object? sender, EventArgs e)
    {
        // Unregisters from the messenger so the closed window gets no further messages.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
