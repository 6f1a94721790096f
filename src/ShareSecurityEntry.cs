using System.Security.AccessControl;
using PermissionsReporter.Core.Model;

/// <summary>
/// One access entry of a share's permissions (the share ACL, not NTFS): server, share, trustee,
/// rights, allow/deny, inheritance flags, the folder the share points to and that folder's owner.
/// Entries read from a saved report are filled through the settable properties.
/// </summary>
public sealed class ShareSecurityEntry
{
    public ShareSecurityEntry()
    {
    }

    public ShareSecurityEntry(string server, string name, string sidString, FileSystemRights rights, AceType aceType,
        AceFlags aceFlags, string principal, string folderPath, string owner, SecurityPrincipalInfo.SidType principalType)
    {
        Server = server;
        Name = name;
        SidString = sidString;
        RightsValue = rights;
        AceType = aceType;
        AceFlags = aceFlags;
        Principal = principal;
        FolderPath = folderPath;
        Owner = owner;
        PrincipalType = principalType;
    }

    public string Server { get; set; } = string.Empty;

    /// <summary>
    /// The share name, e.g. "Data" for \\server\Data.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public string SidString { get; set; } = string.Empty;

    /// <summary>
    /// The trustee's name as resolved when the share was read.
    /// </summary>
    public string Principal { get; set; } = string.Empty;

    /// <summary>
    /// The local folder on the server that the share exposes, e.g. D:\Data.
    /// </summary>
    public string FolderPath { get; set; } = string.Empty;

    public string Owner { get; set; } = string.Empty;

    public FileSystemRights RightsValue { get; set; }

    public AceType AceType { get; set; } = AceType.AccessAllowed;

    public AceFlags AceFlags { get; set; }

    public SecurityPrincipalInfo.SidType PrincipalType { get; set; } = SecurityPrincipalInfo.SidType.Unknown;

    /// <summary>
    /// The share's UNC path, \\server\name.
    /// </summary>
    public string Path => @"\\" + Server + @"\" + Name;

    public bool Allow => AceType is AceType.AccessAllowed or AceType.AccessAllowedCallback or AceType.AccessAllowedObject
        or AceType.AccessAllowedCallbackObject or AceType.AccessAllowedCompound;

    public string AccessString => Allow ? "Allow" : "Deny";

    /// <summary>
    /// The three share permission levels by name ("FullControl", "Change", "ReadOnly"); any other
    /// mask as its rights list.
    /// </summary>
    public string RightsString
    {
        get
        {
            if ((RightsValue & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                return "FullControl";
            if ((RightsValue & FileSystemRights.Modify) == FileSystemRights.Modify)
                return "Change";
            if ((RightsValue & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute)
                return "ReadOnly";
            return RightsValue.ToString();
        }
    }

    public string PrincipalTypeString => PrincipalType.ToString();

    public string InheritanceString => AceFlags.ToString();

    public FileSystemRights GetRightsEnum() => RightsValue;

    public FileSystemRights GetRights() => RightsValue;

    public void SetRights(FileSystemRights rights) => RightsValue = rights;

    public AceType GetAccessType() => AceType;

    public void SetAccessType(AceType aceType) => AceType = aceType;

    public AceFlags GetAccessFlags() => AceFlags;

    public void SetAccessFlags(AceFlags aceFlags) => AceFlags = aceFlags;

    /// <summary>
    /// The kind of trustee (user, group, alias...), saved as the entry's level in XML reports.
    /// </summary>
    public SecurityPrincipalInfo.SidType GetLevel() => PrincipalType;

    public void SetLevel(SecurityPrincipalInfo.SidType principalType) => PrincipalType = principalType;

    public SecurityPrincipalInfo.SidType GetAccountType() => PrincipalType;

    public AceFlags GetInheritance() => AceFlags;

    public string GetClipboardString() => ToClipboard();

    /// <summary>
    /// The entry's columns separated by tabs, for the clipboard.
    /// </summary>
    public string ToClipboard()
    {
        return string.Join("\t", Server, Name, Principal, RightsString, AccessString, Owner, FolderPath, SidString,
            PrincipalTypeString, InheritanceString);
    }
}
