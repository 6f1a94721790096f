// Stand-in for TaskDialogInterop (TaskDialogOptions, TaskDialogCommonButtons, VistaTaskDialogIcon,
// TaskDialogCallback): what TaskDialog.Show puts in its dialog.
using System.Windows;

namespace TaskDialogInterop;

/// <summary>
/// The standard button sets a task dialog can show.
/// </summary>
public enum TaskDialogCommonButtons
{
    None,
    YesNo,
    Close,
}

/// <summary>
/// The icons a task dialog can show beside its main instruction and its footer.
/// </summary>
public enum VistaTaskDialogIcon
{
    None,
    Warning,
    Information,
}

/// <summary>
/// Receives the dialog's notifications (here: hyperlink clicks). The return value is ignored for
/// hyperlink notifications.
/// </summary>
public delegate bool TaskDialogCallback(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData);

/// <summary>
/// Contents of a task dialog. &lt;a href="..."&gt;label&lt;/a&gt; in Content or FooterText becomes a link
/// whose click reaches Callback as a HyperlinkClicked notification carrying the href.
/// </summary>
public class TaskDialogOptions
{
    public Window Owner { get; set; }

    public string Title { get; set; }

    public string MainInstruction { get; set; }

    public string Content { get; set; }

    public VistaTaskDialogIcon MainIcon { get; set; }

    public VistaTaskDialogIcon FooterIcon { get; set; }

    public string FooterText { get; set; }

    /// <summary>
    /// Text of the verification check box; no check box is shown when it is empty.
    /// </summary>
    public string VerificationText { get; set; }

    public TaskDialogCommonButtons CommonButtons { get; set; }

    public TaskDialogCallback Callback { get; set; }
}
