// Stand-in for Tulpep.ActiveDirectoryObjectPicker (DirectoryObject): one account chosen in the
// DirectoryObjectPickerDialog stand-in.
namespace Tulpep.ActiveDirectoryObjectPicker;

public class DirectoryObject
{
    internal DirectoryObject(string name, object[] fetchedAttributes)
    {
        Name = name;
        FetchedAttributes = fetchedAttributes;
    }

    /// <summary>
    /// The name as the user typed it.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// One entry per DirectoryObjectPickerDialog.AttributesToFetch entry, in the same order. See the
    /// dialog for which attributes get a value; the others are null.
    /// </summary>
    public object[] FetchedAttributes { get; }
}
