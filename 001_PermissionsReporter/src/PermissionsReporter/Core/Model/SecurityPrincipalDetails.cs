using System.Security.Principal;
using PermissionsReporter.Core.ActiveDirectory;

namespace PermissionsReporter.Core.Model;

/// <summary>
/// A trustee with its directory details, the groups it belongs to and, for a group, its members.
/// </summary>
public class SecurityPrincipalDetails
{
    public enum PrincipalType
    {
        Unknown,
        User,
        UserDisabled,
        Group,
        Computer,
        ComputerDisabled,
        ManagedServiceAccount,
        ManagedServiceAccountDisabled,
        GroupManagedServiceAccount,
        GroupManagedServiceAccountDisabled
    }

    private readonly AdExtendedInfo adInfo = new();
    private readonly List<SecurityPrincipalDetails> memberOf = [];
    private readonly List<SecurityPrincipalDetails> groupMembers = [];

    public SecurityPrincipalDetails(SecurityPrincipalInfo info, string parentDescription)
    {
        Sid = info.Sid;
        AccountName = info.AccountName;
        NetBiosDomainName = info.Domain;
        Computer = info.Computer;
        ParentDescription = parentDescription;
        Type = info.Type switch
        {
            SecurityPrincipalInfo.SidType.User => PrincipalType.User,
            SecurityPrincipalInfo.SidType.Computer => PrincipalType.Computer,
            SecurityPrincipalInfo.SidType.Group or SecurityPrincipalInfo.SidType.Alias or SecurityPrincipalInfo.SidType.WellKnownGroup => PrincipalType.Group,
            _ => PrincipalType.Unknown
        };
    }

    public SecurityIdentifier Sid { get; set; }
    public string SidString => Sid?.Value;
    public string AccountName { get; set; }
    public string DisplayName { get; set; }
    public string NetBiosDomainName { get; set; }
    public string Computer { get; set; }

    /// <summary>
    /// The group through which this principal was found; empty for a direct trustee.
    /// </summary>
    public string ParentDescription { get; set; }

    /// <summary>
    /// The domain to search first; null when the principal carries no domain.
    /// </summary>
    public string? PreferredDomainName => string.IsNullOrEmpty(NetBiosDomainName) ? null : NetBiosDomainName;

    public PrincipalType Type { get; set; }
    public bool IsGroup => Type == PrincipalType.Group;
    public bool IsWellKnownSid => WellKnownSidHelper.IsSidWellKnown(Sid);

    /// <summary>
    /// True while the entry was only created as a member or group of another principal and its own
    /// MemberOf and members have not been read yet.
    /// </summary>
    public bool IsNestedMember { get; set; }

    public string Description { get => adInfo.Description; set => adInfo.Description = value; }
    public string Title { get => adInfo.Title; set => adInfo.Title = value; }
    public string Department { get => adInfo.Department; set => adInfo.Department = value; }
    public string Manager { get => adInfo.Manager; set => adInfo.Manager = value; }
    public DateTime? Created { get => adInfo.Created; set => adInfo.Created = value; }
    public string? HistoricalSid { get => adInfo.HistoricalSid; set => adInfo.HistoricalSid = value; }

    public bool HasMemberOf => memberOf.Count > 0;
    public bool HasGroupMembers => groupMembers.Count > 0;

    public void AddMemberOf(IEnumerable<SecurityPrincipalDetails> groups)
    {
        memberOf.AddRange(groups);
    }

    public void AddGroupMembers(IEnumerable<SecurityPrincipalDetails> members)
    {
        groupMembers.AddRange(members);
    }
}
