/*
 * Describes one named permission with a description, a FileSystemRights value and an allow or deny
 * state, and can shorten the rights to their capital letters.
 */
using PermissionsReporter.Core.Utility;
using System.Security.AccessControl;
using System.Linq;

public sealed class PermissionEntry
{
    private FileSystemRights _rights;
    private string _name, _descrip;

    public PermissionEntry(string name, string descrip, FileSystemRights rights)
    {
        Name = name;
        Descrip = descrip;
        SetRights(rights);
    }

    /// <summary>
    /// Allow and Deny are always set as opposites here; constructors without the flag leave both
    /// false.
    /// </summary>
    public PermissionEntry(string name, string descrip, FileSystemRights rights, bool allow) : this(name, descrip, rights)
    {
        Allow = allow;
        Deny = !allow;
    }

    /// <summary>
    /// Rights stay at the enum's default zero value until SetRights is called.
    /// </summary>
    public PermissionEntry(string name, string descrip)
    {
        Name = name;
        Descrip = descrip;
    }

    public PermissionEntry(string name, string descrip, bool allow) : this(name, descrip)
    {
        Allow = allow;
        Deny = !allow;
    }

    public FileSystemRights GetRights()
    {
        return _rights;
    }

    public void SetRights(FileSystemRights rights)
    {
        _rights = rights;
    }

    public bool Allow { get; set; }

    public bool Deny { get; set; }

    public string GetAbbreviation()
    {
        return Abbreviate(GetRights());
    }

    public string Name
    {
        get => _name;
        // Stores the string that Intern returns from the named cache category, which need not be
        // the reference that was passed in.
        set => _name = StringCache
                       .GetInstance(StringCacheCategory.DigitalSignatureDecoratorsNames)
                                              .Intern(value);
    }

    public string Descrip
    {
        get => _descrip;
        set => _descrip = value;
    }

    /// <summary>
    /// Keeps only the uppercase letters of the enum's name text, so FullControl becomes FC and
    /// ReadAndExecute becomes RAE.
    /// </summary>
    public static string Abbreviate(FileSystemRights fileSystemRights)
    {
        return string.Join(string.Empty,
                           from char c in fileSystemRights.ToString()
                           where char.IsUpper(c)
                           select c);
    }
}
