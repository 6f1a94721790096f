using System.Globalization;
using System.Security.Principal;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Strings;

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
        GroupManagedServiceAccountDisabled,
        WellKnown,
        WellKnownGroup,
        UnknownAccount,
        LocalGroup,
        BuiltInLocalGroup,
        DomainGroup,
        DeletedAccount,
        UserManagedServiceAccount,
        DomainController,
        KnownGood,
        Service,
        ComputerService,
        Device,
        Alias,
        AccountingGroup,
        ComputerGroup,
        MercuryIptMeeting,
        MercuryIptMeetingRole,
        MercuryRooClassic,
        MercuryRooClassicRole,
        Domain,
        AppIdentity,
        LocalSystemGroup,
        GlobalGroup,
        UniversalGroup,
        None,
        FindAll,
        ForeignSecurityPrincipal
    }

    private readonly AdExtendedInfo adInfo = new();
    private readonly List<SecurityPrincipalDetails> memberOf = [];
    private readonly List<SecurityPrincipalDetails> groupMembers = [];

    /// <summary>
    /// An empty principal: no SID, empty names and Unknown type, filled in by the caller.
    /// </summary>
    public SecurityPrincipalDetails()
        : this(new SecurityPrincipalInfo(), string.Empty)
    {
    }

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
    public bool IsGroup => Type is PrincipalType.Group or PrincipalType.WellKnownGroup or PrincipalType.LocalGroup
        or PrincipalType.BuiltInLocalGroup or PrincipalType.DomainGroup or PrincipalType.Alias or PrincipalType.AccountingGroup
        or PrincipalType.ComputerGroup or PrincipalType.LocalSystemGroup or PrincipalType.GlobalGroup or PrincipalType.UniversalGroup;

    /// <summary>
    /// The account kinds that carry an enabled/disabled state in the directory (users, computers
    /// and service accounts); false for groups, well-known and unresolved principals.
    /// </summary>
    public bool SupportsEnabledState => Type is PrincipalType.User or PrincipalType.UserDisabled
        or PrincipalType.Computer or PrincipalType.ComputerDisabled or PrincipalType.DomainController
        or PrincipalType.ManagedServiceAccount or PrincipalType.ManagedServiceAccountDisabled
        or PrincipalType.GroupManagedServiceAccount or PrincipalType.GroupManagedServiceAccountDisabled
        or PrincipalType.UserManagedServiceAccount;

    /// <summary>
    /// Managed (MSA, gMSA), user-managed and service accounts, enabled or not.
    /// </summary>
    public bool IsServiceAccount => Type is PrincipalType.ManagedServiceAccount or PrincipalType.ManagedServiceAccountDisabled
        or PrincipalType.GroupManagedServiceAccount or PrincipalType.GroupManagedServiceAccountDisabled
        or PrincipalType.UserManagedServiceAccount or PrincipalType.Service or PrincipalType.ComputerService;

    /// <summary>
    /// The display name of the type; types without a resource string show their enum name.
    /// </summary>
    public string TypeString => Type switch
    {
        PrincipalType.Unknown => CorePrincipalStrings.PrincipalTypeUnknown,
        PrincipalType.User => CorePrincipalStrings.PrincipalTypeUser,
        PrincipalType.UserDisabled => CorePrincipalStrings.PrincipalTypeUserDisabled,
        PrincipalType.Group => CorePrincipalStrings.PrincipalTypeGroup,
        PrincipalType.Computer => CorePrincipalStrings.PrincipalTypeComputer,
        PrincipalType.ComputerDisabled => CorePrincipalStrings.PrincipalTypeComputerDisabled,
        PrincipalType.ManagedServiceAccount => CorePrincipalStrings.PrincipalTypeManagedServiceAccount,
        PrincipalType.ManagedServiceAccountDisabled => CorePrincipalStrings.PrincipalTypeManagedServiceAccountDisabled,
        PrincipalType.GroupManagedServiceAccount => CorePrincipalStrings.PrincipalTypeGroupManagedServiceAccount,
        PrincipalType.GroupManagedServiceAccountDisabled => CorePrincipalStrings.PrincipalTypeGroupManagedServiceAccountDisabled,
        _ => Type.ToString()
    };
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

    /// <summary>
    /// The creation date in the current culture; empty when it is not known.
    /// </summary>
    public string CreatedString => Created?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
    public string? HistoricalSid { get => adInfo.HistoricalSid; set => adInfo.HistoricalSid = value; }

    /// <summary>
    /// True for a trustee found in an access entry itself, not only as a member or group of
    /// another principal.
    /// </summary>
    public bool HasDirectPermissions => !IsNestedMember && string.IsNullOrEmpty(ParentDescription);

    public bool HasMemberOf => memberOf.Count > 0;
    public bool HasGroupMembers => groupMembers.Count > 0;

    /// <summary>
    /// The members found for this group, nested members included; empty for a non-group.
    /// </summary>
    public List<SecurityPrincipalDetails> GroupMembers => groupMembers;
    public int GroupMemberCount => groupMembers.Count;

    /// <summary>
    /// The groups this principal belongs to; empty when none were read.
    /// </summary>
    public List<SecurityPrincipalDetails> MemberOf => memberOf;
    public int MemberOfCount => memberOf.Count;

    /// <summary>
    /// The group through which this principal was found (the report's name for ParentDescription).
    /// </summary>
    public string ImmediateParentGroup { get => ParentDescription; set => ParentDescription = value; }

    /// <summary>
    /// Where the historical SID came from; set only when the principal was resolved through one.
    /// </summary>
    public string? HistoricalSidSource { get; set; }
    public bool WasResolvedFromHistoricalSid => !string.IsNullOrEmpty(HistoricalSid);

    /// <summary>
    /// False only for the disabled account types.
    /// </summary>
    public bool IsEnabled => Type is not (PrincipalType.UserDisabled or PrincipalType.ComputerDisabled
        or PrincipalType.ManagedServiceAccountDisabled or PrincipalType.GroupManagedServiceAccountDisabled);

    private string? dnsDomainName;

    /// <summary>
    /// The DNS name of the principal's domain, translated once from its NetBIOS name; empty when
    /// the principal has no domain or the translation fails.
    /// </summary>
    public string DnsDomainname => dnsDomainName ??= string.IsNullOrEmpty(NetBiosDomainName)
        ? string.Empty
        : DomainTranslator.NetbiosToDnsDomain(NetBiosDomainName, null) ?? string.Empty;

    public void AddMemberOf(IEnumerable<SecurityPrincipalDetails> groups)
    {
        memberOf.AddRange(groups);
    }

    public void AddGroupMembers(IEnumerable<SecurityPrincipalDetails> members)
    {
        groupMembers.AddRange(members);
    }
}
