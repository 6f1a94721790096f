/*
 * Gives each directory attribute the queries read one constant, so an attribute is requested and
 * read back from results under the same spelling.
 */
namespace PermissionsReporter.Core.Properties;

/// <summary>
/// LDAP attribute names loaded by the batch queries.
/// </summary>
internal static class PropertyNames
{
    public const string CN = "cn";
    public const string Department = "department";
    public const string Description = "description";
    public const string DisplayName = "displayName";
    public const string DistinguishedName = "distinguishedName";
    public const string Member = "member";
    public const string ObjectClass = "objectClass";
    public const string ObjectSid = "objectSid";
    public const string SAMAccountName = "sAMAccountName";
    public const string SIDHistory = "sIDHistory";
    public const string Title = "title";
    /// <summary>
    /// userAccountControl holds an integer of account flag bits, not text.
    /// </summary>
    public const string UserAccountControl = "userAccountControl";
    public const string WhenCreated = "whenCreated";
}
