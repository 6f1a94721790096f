namespace Views;

/// <summary>
/// Sent when a folder becomes the current selection (null when none is selected); the main view
/// model counts the folder's subfolders for the status bar.
/// </summary>
public sealed class FolderSelectedMessage
{
    private readonly FolderNode? folder;

    public FolderSelectedMessage(FolderNode? folder)
    {
        this.folder = folder;
    }

    public FolderNode? GetFolder()
    {
        return folder;
    }
}
