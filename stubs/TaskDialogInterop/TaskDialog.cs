// Stand-in for TaskDialogInterop (TaskDialog.Show): shows the options through the Ookii.Dialogs.Wpf
// stand-in (stubs/Ookii), a plain WPF window, and maps its outcome back to a TaskDialogResult.
using System;

namespace TaskDialogInterop;

/// <summary>
/// Maps the options onto an Ookii task dialog, shows it modally and turns the pressed button and
/// check box state back into a TaskDialogResult.
/// </summary>
public static class TaskDialog
{
    /// <summary>
    /// Shows the dialog modally, centred on options.Owner when it has been shown already.
    /// </summary>
    public static TaskDialogResult Show(TaskDialogOptions options)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        using var dialog = new Ookii.Dialogs.Wpf.TaskDialog
        {
            WindowTitle = options.Title,
            MainInstruction = options.MainInstruction,
            Content = options.Content,
            Footer = options.FooterText,
            MainIcon = ToIcon(options.MainIcon),
            FooterIcon = ToIcon(options.FooterIcon),
            VerificationText = options.VerificationText,
            CenterParent = true,
            EnableHyperlinks = true,
        };

        var yes = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Yes);
        var no = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.No);
        var close = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Close);
        switch (options.CommonButtons)
        {
            case TaskDialogCommonButtons.YesNo:
                dialog.Buttons.Add(yes);
                dialog.Buttons.Add(no);
                break;
            case TaskDialogCommonButtons.Close:
                dialog.Buttons.Add(close);
                break;
        }

        if (options.Callback != null)
        {
            TaskDialogCallback callback = options.Callback;
            var active = new ActiveTaskDialog();
            // Only hyperlink clicks are passed to the callback here; the real TaskDialogInterop
            // also sends other notifications, such as dialog creation and button clicks.
            dialog.HyperlinkClicked += (sender, e) =>
                callback(active, new VistaTaskDialogNotificationArgs(VistaTaskDialogNotification.HyperlinkClicked, e.Href), null);
        }

        Ookii.Dialogs.Wpf.TaskDialogButton clicked = dialog.ShowDialog(options.Owner);

        TaskDialogSimpleResult result = TaskDialogSimpleResult.None;
        if (clicked == yes)
        {
            result = TaskDialogSimpleResult.Yes;
        }
        else if (clicked == no)
        {
            result = TaskDialogSimpleResult.No;
        }
        else if (clicked == close)
        {
            result = TaskDialogSimpleResult.Close;
        }

        bool? verificationChecked = string.IsNullOrEmpty(options.VerificationText)
            ? null
            : dialog.IsVerificationChecked;
        return new TaskDialogResult(result, verificationChecked);
    }

    private static Ookii.Dialogs.Wpf.TaskDialogIcon ToIcon(VistaTaskDialogIcon icon)
    {
        return icon switch
        {
            VistaTaskDialogIcon.Warning => Ookii.Dialogs.Wpf.TaskDialogIcon.Warning,
            VistaTaskDialogIcon.Information => Ookii.Dialogs.Wpf.TaskDialogIcon.Information,
            _ => Ookii.Dialogs.Wpf.TaskDialogIcon.None,
        };
    }

    private sealed class ActiveTaskDialog : IActiveTaskDialog
    {
    }
}
