using System.Media;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using GlobalStrings = PermissionsReporter.CoreStd.Utility.GlobalStrings;
using S = PermissionsReporter.Strings.DialogStrings;

/// <summary>
/// Provides modern dialog boxes using Telerik RadWindow controls,
/// with fallback to standard MessageBox for error scenarios.
/// </summary>
public static class DialogService
{
    #region Public Dialog Methods

    /// <summary>
    /// Displays an error dialog.
    /// </summary>
    /// <param name="message">Error message to display.</param>
    /// <param name="parentWindow">Parent window (optional).</param>
    public static void ShowError(string message, Window? parentWindow)
    {
        try
        {
            RadWindow.Alert(new DialogParameters
            {
                Content = CreateWrappedText(message),
                Header = CreateFormattedText(S.HeaderError),
                Owner = GetSafeParent(parentWindow),
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                Opened = (_, _) => SystemSounds.Exclamation.Play(),
            });
        }
        catch
        {
            // Any failure of the themed dialog falls back to the standard message box, so the
            // error is still shown.
            MessageBox.Show(message, GlobalStrings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Displays an informational dialog.
    /// </summary>
    public static void ShowInfo(string message, Window? parentWindow)
    {
        try
        {
            RadWindow.Alert(new DialogParameters
            {
                Content = CreateWrappedText(message),
                Header = CreateFormattedText(S.HeaderInfo),
                Owner = GetSafeParent(parentWindow),
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                Opened = OnDialogOpenedNoWindowAlert,
            });
        }
        catch
        {
            MessageBox.Show(message, GlobalStrings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Displays a Yes/No confirmation dialog.
    /// </summary>
    /// <returns>True for Yes, False for No/Cancel.</returns>
    public static bool ConfirmYesNo(string message, Window? parentWindow)
    {
        bool confirmed = false;

        try
        {
            RadWindow.Confirm(new DialogParameters
            {
                Owner = GetSafeParent(parentWindow),
                Header = CreateFormattedText(S.HeaderConfirm),
                Content = CreateWrappedText(message),
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                OkButtonContent = S.ButtonYesProceed,
                CancelButtonContent = S.ButtonNoCancel,
                DefaultFocusedButton = ResponseButton.Cancel,
                Opened = OnDialogOpenedNoWindowAlert,
                Closed = (_, e) =>
                {
                    // Closing the window any way other than OK leaves confirmed false.
                    if (e.DialogResult == true)
                    {
                        confirmed = true;
                    }
                },
            });
        }
        catch
        {
            MessageBoxResult result = MessageBox.Show(message, GlobalStrings.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question);
            confirmed = result == MessageBoxResult.Yes;
        }

        return confirmed;
    }

    /// <summary>
    /// Prompts the user for text input.
    /// </summary>
    /// <returns>User input, or string.Empty if cancelled.</returns>
    public static string PromptText(string message, string defaultValue, Window? parentWindow)
    {
        var result = string.Empty;

        // Unlike the other dialogs, this one has no fallback, so an exception from the prompt
        // reaches the caller.
        RadWindow.Prompt(new DialogParameters
        {
            Content = CreateWrappedText(message),
            Header = CreateFormattedText(S.HeaderPrompt),
            Owner = GetSafeParent(parentWindow),
            DialogStartupLocation = WindowStartupLocation.CenterOwner,
            DefaultPromptResultValue = defaultValue,
            Opened = OnDialogOpenedNoWindowAlert,
            Closed = (sender, e) =>
            {
                // An empty entry reads the same as cancel, so callers cannot tell an empty answer
                // apart from a cancelled prompt.
                if (e.DialogResult == true && !string.IsNullOrEmpty(e.PromptResult))
                {
                    result = e.PromptResult;
                }
            }
        });

        return result;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Turns off transparency for the opened dialog window and plays a system sound.
    /// </summary>
    private static void OnDialogOpenedNoWindowAlert(object? sender, EventArgs _)
    {
        // The sender is assumed to be a RadWindow. Any other sender makes the cast throw.
        RadWindowInteropHelper.SetAllowTransparency((RadWindow)sender!, false);
        SystemSounds.Exclamation.Play();
    }

    /// <summary>
    /// Creates a formatted header TextBlock.
    /// </summary>
    private static TextBlock CreateFormattedText(string text)
    {
        return new TextBlock
        {
            Text = GlobalStrings.ApplicationName + GlobalStrings.HeaderDivider + text,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
        };
    }

    /// <summary>
    /// Creates a wrapped TextBlock for dialog content.
    /// </summary>
    private static TextBlock CreateWrappedText(string text)
    {
        return new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 350,
        };
    }

    /// <summary>
    /// Resolves the active window to use as dialog owner.
    /// </summary>
    private static Window? GetSafeParent(Window? parentWindow)
    {
        // An owner that is hidden or inactive is swapped for the active window, so the dialog is
        // centred on a window the user can see.
        if (parentWindow is null || !parentWindow.IsVisible || !parentWindow.IsActive)
        {
            // Find the current active window if specified window isn't valid
            return GetActiveWindow() ?? Application.Current.MainWindow;
        }

        return parentWindow;
    }

    /// <summary>
    /// Returns the currently active window, if any.
    /// </summary>
    private static Window? GetActiveWindow()
    {
        // SingleOrDefault throws if more than one window reports IsActive. The dialog methods with
        // a try block then use the message-box fallback.
        return Application.Current.Windows
            .OfType<Window>()
            .SingleOrDefault((w) => w.IsActive);
    }

    #endregion

    #region Convenience Methods

    /// <summary>
    /// Shows a "browser launch failed" error dialog.
    /// </summary>
    public static void ShowBrowserLaunchFailure()
    {
        ShowError(S.BrowserLaunchFailed, null);
    }

    #endregion
}
