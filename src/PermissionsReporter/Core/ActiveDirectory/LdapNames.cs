namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Pieces of LDAP search filters.
/// </summary>
internal static class LdapFilters
{
    public const string AnyEntry = "(&(objectClass=*)(objectSid=";
    public const string EntryClassClose = "))";
    public const string ObjectClassWildcard = "(objectClass=*)";
    public const string HasPrimaryGroupTokenPrefix = "(primaryGroupID=";
    public const string HasPrimaryGroupTokenSuffix = ")";
}

/// <summary>
/// Pieces of LDAP binding paths.
/// </summary>
internal static class LdapPaths
{
    public const string SidBindPrefix = "LDAP://<SID=";
    public const string SidBindSuffix = ">";
}

/// <summary>
/// WinNT provider scheme and schema class names.
/// </summary>
internal static class SchemaClassNames
{
    public const string WinNtScheme = "WinNT://";
    public const string WinNtGroupSuffix = ",group";
    public const string Group = "group";
    public const string User = "user";
    public const string Computer = "computer";
}

/// <summary>
/// Methods invoked on ADSI objects through DirectoryEntry.Invoke.
/// </summary>
internal static class DirectEntryMethodNames
{
    public const string Members = "Members";
}

/// <summary>
/// userAccountControl flags (lmaccess.h).
/// </summary>
[Flags]
internal enum AccountFlags
{
    UF_ACCOUNTDISABLE = 0x0002
}
