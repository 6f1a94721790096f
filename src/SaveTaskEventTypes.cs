/// <summary>
/// Tags of the <see cref="TaggedValue"/> messages that the task editor's view model sends to its
/// dialog (TaskEditViewModel sends, TaskDialogView reads).
/// </summary>
public static class SaveTaskEventTypes
{
    public static string Save => ResourceStringLoader.GetString(401198786);
}
