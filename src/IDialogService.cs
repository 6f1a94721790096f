/*
 * Abstracts message, error and true/false confirmation dialogs shown over an owner window.
 */
using System;
using System.Windows;

public interface IDialogService
{
    void ShowMessage(string message, Window owner);
    void ShowError(string message, Window owner);
    void ShowError(Exception exception, Window owner);
    bool ConfirmAction(string message, Window owner);
}
