// Stand-in for Ookii.Dialogs.Wpf (TaskDialogButton, TaskDialogButtonCollection, ButtonType): the buttons a
// task dialog shows; ShowDialog returns the instance that was clicked.
using System.Collections.ObjectModel;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// The standard buttons a task dialog knows. Custom marks a button made from caller text.
/// </summary>
public enum ButtonType
{
    Custom,
    Yes,
    No,
    Cancel,
    Close,
}

/// <summary>
/// One button of a task dialog: a standard button (Yes, No, Cancel, Close) or one with caller text.
/// Results are compared by reference, so each instance stands for exactly one button.
/// </summary>
public class TaskDialogButton
{
    public TaskDialogButton(ButtonType type)
    {
        ButtonType = type;
        Text = type switch
        {
            ButtonType.Yes => "_Yes",
            ButtonType.No => "_No",
            ButtonType.Cancel => "Cancel",
            ButtonType.Close => "_Close",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// A custom button. An '&amp;' in the text marks the access key, as in Win32 ("&amp;&amp;" is a literal '&amp;').
    /// </summary>
    public TaskDialogButton(string text)
    {
        ButtonType = ButtonType.Custom;
        Text = ToAccessText(text ?? string.Empty);
    }

    internal ButtonType ButtonType { get; }

    /// <summary>
    /// Button text in WPF access-key form ('_' before the access key).
    /// </summary>
    internal string Text { get; }

    private static string ToAccessText(string text)
    {
        var result = new System.Text.StringBuilder(text.Length + 4);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '_')
            {
                result.Append("__");
            }
            else if (c == '&' && i + 1 < text.Length && text[i + 1] == '&')
            {
                result.Append('&');
                i++;
            }
            else if (c == '&')
            {
                result.Append('_');
            }
            else
            {
                result.Append(c);
            }
        }

        return result.ToString();
    }
}

/// <summary>
/// The buttons of a task dialog, shown left to right in the order they were added.
/// </summary>
public class TaskDialogButtonCollection : Collection<TaskDialogButton>
{
}
