namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// LDAP attribute names and the parts of ranged attribute names (e.g. "member;range=0-1499").
/// </summary>
internal static class AdAttributeNames
{
    public const string CommonName = "cn";
    public const string Comment = "comment";
    public const string Department = "department";
    public const string Description = "description";
    public const string DisplayName = "displayName";
    public const string DistinguishedName = "distinguishedName";
    public const string Member = "member";
    public const string Name = "name";
    public const string ObjectClass = "objectClass";
    public const string ObjectSid = "objectSid";
    public const string PrimaryGroupToken = "primaryGroupToken";
    public const string SamAccountName = "sAMAccountName";
    public const string SamAccountType = "sAMAccountType";
    public const string Title = "title";
    public const string UserAccountControl = "userAccountControl";
    public const string WhenCreated = "whenCreated";

    /// <summary>
    /// RangeOption is appended to an attribute name to ask for one slice of a multi-valued
    /// attribute; RangeKey is the same marker without the leading semicolon.
    /// </summary>
    public const string RangeKey = "range=";
    public const string RangeOption = ";range=";
    public const string RangeOpenEnd = "*";
    /// <summary>
    /// Prefix, start index and RangedMemberSuffix make an open-ended request, e.g.
    /// "member;range=1500-*" asks for every member from index 1500 on.
    /// </summary>
    public const string RangedMemberPrefix = "member;range=";
    public const string RangedMemberSuffix = "-*";
}
