// Stand-in for TaskDialogInterop (IActiveTaskDialog, VistaTaskDialogNotificationArgs,
// VistaTaskDialogNotification): what a TaskDialogCallback is told while the dialog is open.
namespace TaskDialogInterop;

/// <summary>
/// The dialog that is showing, passed to the callback. The callers in this program use no member of it.
/// </summary>
public interface IActiveTaskDialog
{
}

/// <summary>
/// The notifications the stand-in dialog raises.
/// </summary>
public enum VistaTaskDialogNotification
{
    HyperlinkClicked,
}

public class VistaTaskDialogNotificationArgs
{
    internal VistaTaskDialogNotificationArgs(VistaTaskDialogNotification notification, string hyperlink)
    {
        Notification = notification;
        Hyperlink = hyperlink;
    }

    public VistaTaskDialogNotification Notification { get; }

    /// <summary>
    /// The href of the clicked link, exactly as written in the dialog text.
    /// </summary>
    public string Hyperlink { get; }
}
