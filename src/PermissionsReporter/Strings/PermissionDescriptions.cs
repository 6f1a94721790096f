/*
 * Holds fixed English text for file system permissions: short labels for basic permission sets, a
 * sentence for most of those sets, the names of the individual advanced permissions, and a longer
 * description for each. Every value is a plain string constant, not looked up through EnumStrings
 * like the column headers. Each label pairs with its description by the same name plus Desc.
 */
namespace PermissionsReporter.Strings;

public static class PermissionDescriptions
{
    /// <summary>
    /// These are labels for basic permission sets. FullControl, Modify, Read, ReadExec, Write,
    /// ListFolder and Special each have a matching Desc constant below. Change, FilesOnly and
    /// Unknown have none, and Delete's description is DeleteDesc in the advanced group.
    /// </summary>
    public const string FullControl = "Full control";
    public const string Modify = "Modify";
    public const string Read = "Read";
    public const string ReadExec = "Read and execute";
    public const string Write = "Write";
    public const string ListFolder = "List folder contents";
    public const string Change = "Change";
    public const string Special = "Special";
    public const string FilesOnly = "Files only";
    public const string Delete = "Delete";
    public const string Unknown = "Unknown";

    // Permission set descriptions
    public const string FullControlDesc = "Permits reading, writing, changing, and deleting of files and subfolders.";
    /// <summary>
    /// FullControlDesc and ModifyDesc differ in scope. Full control adds changing and deleting of
    /// the contents, while modify permits deleting only the folder itself.
    /// </summary>
    public const string ModifyDesc = "Permits reading and writing of files and subfolders; allows deletion of the folder.";
    public const string ReadDesc = "Permits viewing and listing of files and subfolders.";
    public const string ReadExecDesc = "Permits viewing and listing of files and subfolders as well as executing of files; inherited by files and folders";
    public const string WriteDesc = "Permits adding of files and subfolders.";
    /// <summary>
    /// This matches ReadExecDesc up to the final clause, which narrows inheritance from files and
    /// folders to folders only. That clause is the only text telling the two apart.
    /// </summary>
    public const string ListFolderDesc = "Permits viewing and listing of files and subfolders as well as executing of files; inherited by folders only.";
    public const string SpecialDesc = "Specific combination of advanced permissions.";

    // Individual permission names
    public const string TraverseExec = "Traverse folder / Execute file";
    /// <summary>
    /// Each name that joins two terms with a slash covers a folder meaning and a file meaning of
    /// one right, and its Desc text explains both halves. For example, List folder applies to
    /// folders and Read data applies to files.
    /// </summary>
    public const string ListRead = "List folder / Read data";
    public const string ReadAttribs = "Read attributes";
    public const string ReadExtAttribs = "Read extended attributes";
    public const string CreateWrite = "Create files / Write data";
    public const string CreateAppend = "Create folders / Append data";
    public const string WriteAttribs = "Write attributes";
    public const string WriteExtAttribs = "Write extended attributes";
    public const string DeleteSubFiles = "Delete subfolders and files";
    public const string ReadPerms = "Read permissions";
    public const string ChangePerms = "Change permissions";
    public const string TakeOwnership = "Take ownership";

    // Advanced permission descriptions
    public const string TraverseExecDesc = "Traverse Folder allows or denies moving through folders to reach other files or folders, even if the user has no permissions for the traversed folders (applies to folders only). Execute File allows or denies running program files (applies to files only).";
    /// <summary>
    /// Each of the twelve names above has a description named with the added Desc suffix.
    /// DeleteDesc is the thirteenth and pairs with the Delete label from the basic group.
    /// </summary>
    public const string ListReadDesc = "List Folder allows or denies viewing file names and subfolder names within the folder (applies to folders only). Read Data allows or denies viewing data in files (applies to files only).";
    public const string ReadAttribsDesc = "Allows or denies viewing the attributes of a file or folder, such as read-only and hidden. Attributes are defined by NTFS file system.";
    public const string ReadExtAttribsDesc = "Allows or denies viewing the extended attributes of a file or folder. Extended attributes are defined by programs and may vary by program.";
    public const string CreateWriteDesc = "Create Files allows or denies creating files within the folder (applies to folders only). Write Data allows or denies making changes to the file and overwriting existing content (applies to files only).";
    public const string CreateAppendDesc = "Create Folders allows or denies creating folders within the folder (applies to folders only). Append Data allows or denies making changes to the end of the file but not changing, deleting, or overwriting existing data (applies to files only).";
    public const string WriteAttribsDesc = "Allows or denies changing the attributes of a file or folder, such as read-only or hidden. Attributes are defined by NTFS.";
    public const string WriteExtAttribsDesc = "Allows or denies changing the extended attributes of a file or folder. Extended attributes are defined by programs and may vary by program.";
    /// <summary>
    /// DeleteSubFilesDesc and DeleteDesc refer to each other: an item can be deleted either by
    /// Delete on the item or by Delete subfolders and files on its parent.
    /// </summary>
    public const string DeleteSubFilesDesc = "Allows or denies deleting subfolders and files, even if the Delete permission has not been granted on the subfolder or file.";
    public const string DeleteDesc = "Allows or denies deleting the file or folder. If you do not have Delete permission on a file or folder, you can still delete it if you have been granted Delete Subfolders and Files on the parent folder.";
    public const string ReadPermsDesc = "Allows or denies reading permissions of the file or folder, such as Full Control, Read, and Write.";
    public const string ChangePermsDesc = "Allows or denies changing permissions of the file or folder, such as Full Control, Read, and Write.";
    public const string TakeOwnershipDesc = "Allows or denies taking ownership of the file or folder. The owner of a file or folder can always change permissions on it, regardless of any existing permissions that protect the file or folder.";
}
