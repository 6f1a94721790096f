// Stand-in for Ookii.Dialogs.Wpf (TaskDialogIcon): the icons a task dialog can show beside its main
// instruction and its footer.
namespace Ookii.Dialogs.Wpf;

public enum TaskDialogIcon
{
    None,
    Warning,
    Information,
}
