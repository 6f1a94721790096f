/*
 * Implements IDialogService by forwarding each call, with its optional owner window, to the static
 * DialogService. The exception overload shows the exception's text from GetFullMessage, and
 * ConfirmAction returns the answer from ConfirmYesNo.
 */
using System.Windows;
using PermissionsReporter.Core.Extensions;

/// <summary>
/// Shows messages, errors and confirmations through the application's dialogs.
/// </summary>
public sealed class MessageDialogFacade : IDialogService {
    public MessageDialogFacade() { }

    public void ShowError(string message, Window owner = null) {
        DialogService.ShowError(message, owner);
    }

    public void ShowError(Exception exception, Window owner = null) {
        this.ShowError(exception.GetFullMessage(), owner);
    }

    public bool ConfirmAction(string message, Window owner = null) {
        return DialogService.ConfirmYesNo(message, owner);
    }

    public void ShowMessage(string message, Window owner = null) {
        DialogService.ShowInfo(message, owner);
    }
}
