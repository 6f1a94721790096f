namespace PermissionsReporter.CoreStd;

/// <summary>
/// Fixed protocol strings.
/// </summary>
public static class Strings
{
    /// <summary>
    /// Scheme prefix of an LDAP ADsPath.
    /// </summary>
    public const string LDAP = "LDAP://";
}
