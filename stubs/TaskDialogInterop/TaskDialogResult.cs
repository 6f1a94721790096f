// Stand-in for TaskDialogInterop (TaskDialogResult, TaskDialogSimpleResult): which button closed the
// dialog and the state of its verification check box.
namespace TaskDialogInterop;

/// <summary>
/// The button that closed a task dialog. None means the window was closed without a button.
/// </summary>
public enum TaskDialogSimpleResult
{
    None,
    Yes,
    No,
    Close,
}

public class TaskDialogResult
{
    internal TaskDialogResult(TaskDialogSimpleResult result, bool? verificationChecked)
    {
        Result = result;
        VerificationChecked = verificationChecked;
    }

    public TaskDialogSimpleResult Result { get; }

    /// <summary>
    /// State of the verification check box, or null when the dialog had none.
    /// </summary>
    public bool? VerificationChecked { get; }
}
