using System.Linq;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

/// <summary>
/// Wraps one security principal for the details view. Text fields fall back to NotSet when empty,
/// and the class builds both the on-screen summary and the plain-text export.
/// </summary>
public sealed class PrincipalDetailsViewModel : ObservableObject
{
    private readonly PermissionsReporter.Core.Model.SecurityPrincipalDetails _principal;
    private readonly System.Collections.Generic.List<FilterRuleEntry> _filterStats;
    private byte _selectedTabIndex;

    public PrincipalDetailsViewModel(PermissionsReporter.Core.Model.SecurityPrincipalDetails principal)
    {
        _principal = principal;
        // Filter stats are read from the shared store once, at construction, and sorted by
        // description. Later changes in the store do not show up here, and StatCount and the
        // export both use this same snapshot.
        _filterStats = PermissionsStore.GetInstance().FilterStats.EnumerateEntries(_principal)
            .OrderBy(static element => element.Description).ToList();
    }

    #region Bind-able Properties

    public System.Collections.Generic.List<FilterRuleEntry> FilterStats => _filterStats;

    /// <summary>
    /// Every read builds a new list. When the principal has no members, the list is empty rather
    /// than null, so bindings and Count checks never see null.
    /// </summary>
    public System.Collections.Generic.List<PermissionsReporter.Core.Model.SecurityPrincipalDetails> GroupMembers =>
        _principal.HasGroupMembers
            ? _principal.GroupMembers.ToList()
            : new System.Collections.Generic.List<PermissionsReporter.Core.Model.SecurityPrincipalDetails>();

    /// <summary>
    /// Same rule as GroupMembers: a fresh list on each read, and an empty list when the principal
    /// belongs to no groups.
    /// </summary>
    public System.Collections.Generic.List<PermissionsReporter.Core.Model.SecurityPrincipalDetails> MemberOf =>
        _principal.HasMemberOf ? _principal.MemberOf.ToList() : new System.Collections.Generic.List<PermissionsReporter.Core.Model.SecurityPrincipalDetails>();

    /// <summary>
    /// Falls back to the computer name when the NetBIOS domain name is null or empty.
    /// </summary>
    public string Domain => string.IsNullOrEmpty(_principal.NetBiosDomainName)
        ? _principal.Computer
        : _principal.NetBiosDomainName;

    /// <summary>
    /// Gets the Created Date of this Account in a SortableDateString format.
    /// </summary>
    public string CreatedString => _principal.CreatedString;

    /// <summary>
    /// Gets the SAMAccountName of this Account.
    /// </summary>
    public string AccountName => _principal.AccountName;

    /// <summary>
    /// Gets the DisplayName of this Account.
    /// </summary>
    public string DisplayName => _principal.DisplayName;

    /// <summary>
    /// Gets the Principal Type String of this Account.
    /// </summary>
    public string TypeString => _principal.TypeString;

    /// <summary>
    /// Gets the Sum of this Accounts' Permission Count.
    /// </summary>
    public long StatCount => FilterStats.Sum(static e => e.Count);

    /// <summary>
    /// Gets the SID of this Account.
    /// </summary>
    public string SidString => _principal.SidString;

    /// <summary>
    /// Gets the Description of this Account.
    /// </summary>
    public string Description => string.IsNullOrEmpty(_principal.Description) ? CommonStrings.NotSet : _principal.Description;

    /// <summary>
    /// Gets the Manager of this Account.
    /// </summary>
    public string Manager => string.IsNullOrEmpty(_principal.Manager) ? CommonStrings.NotSet : _principal.Manager;

    /// <summary>
    /// Gets the Department of this Account.
    /// </summary>
    public string Department => string.IsNullOrEmpty(_principal.Department)
        ? CommonStrings.NotSet
        : _principal.Department;

    /// <summary>
    /// Gets the Title of this Account.
    /// </summary>
    public string Title => string.IsNullOrEmpty(_principal.Title) ? CommonStrings.NotSet : _principal.Title;

    /// <summary>
    /// Gets whether this principal was resolved from a historical SID.
    /// </summary>
    public bool WasResolvedFromHistoricalSid => _principal.WasResolvedFromHistoricalSid;

    /// <summary>
    /// Gets the historical SID that this account was resolved from, if applicable.
    /// </summary>
    public string HistoricalSid => _principal.HistoricalSid ?? string.Empty;

    /// <summary>
    /// Gets the source description of the historical SID.
    /// </summary>
    public string HistoricalSidSource => string.IsNullOrEmpty(_principal.HistoricalSidSource)
        ? CommonStrings.NotSet
        : _principal.HistoricalSidSource;

    /// <summary>
    /// Gets or sets the index of the currently selected tab.
    /// </summary>
    public byte SelectedTabIndex
    {
        get => _selectedTabIndex;
        // The index is a byte, so it only ranges from 0 to 255.
        set => SetProperty(ref _selectedTabIndex, value);
    }

    /// <summary>
    /// Gets the formatted details text.
    /// </summary>
    public string FormattedDetailsText
    {
        get
        {
            var details = new System.Text.StringBuilder();
            // This short summary leaves out Domain and the group and permission sections. Those
            // appear only in FormattedFullDetailsText.
            details.AppendLine($"Account Name: {AccountName}");
            details.AppendLine($"Display Name: {DisplayName}");
            details.AppendLine($"SID: {SidString}");
            // Historical SID lines appear only for principals resolved from a historical SID.
            // Otherwise HistoricalSid would be empty and its source would read as NotSet.
            if (WasResolvedFromHistoricalSid)
            {
                details.AppendLine($"Historical SID: {HistoricalSid}");
                details.AppendLine($"Historical SID Source: {HistoricalSidSource}");
            }
            details.AppendLine($"Description: {Description}");
            details.AppendLine($"Type: {TypeString}");
            details.AppendLine($"Title: {Title}");
            details.AppendLine($"Department: {Department}");
            details.AppendLine($"Manager: {Manager}");
            details.AppendLine($"Created: {CreatedString}");
            return details.ToString();
        }
    }

    /// <summary>
    /// Gets the formatted full details text for export.
    /// </summary>
    public string FormattedFullDetailsText
    {
        get
        {
            // The builder starts with the rule text, and the next AppendLine() ends that first
            // line.
            var sb = new System.Text.StringBuilder("-------------------------");
            sb.AppendLine();
            sb.AppendLine($"Account Name:\t{AccountName}");
            sb.AppendLine("-------------------------");
            sb.AppendLine($"Display Name: {DisplayName}");
            sb.AppendLine($"SID: {SidString}");
            if (WasResolvedFromHistoricalSid)
            {
                sb.AppendLine($"Historical SID: {HistoricalSid}");
                sb.AppendLine($"Historical SID Source: {HistoricalSidSource}");
            }
            sb.AppendLine($"Description: {Description}");
            sb.AppendLine($"Type: {TypeString}");
            sb.AppendLine($"Domain: {Domain}");
            sb.AppendLine($"Title: {Title}");
            sb.AppendLine($"Department:{Department}");
            sb.AppendLine($"Manager: {Manager}");
            sb.AppendLine($"Created: {CreatedString}");
            sb.AppendLine();
            sb.AppendLine("-------------------------");
            sb.AppendLine($"Group Members [{GroupMembers.Count}]");
            sb.AppendLine("-------------------------");
            if (GroupMembers.Count > 0)
            {
                foreach (var member in GroupMembers)
                {
                    // A trailing asterisk marks nested members in the export. The plain account
                    // name means a direct member.
                    var nestedNotation = member.IsNestedMember ? "*" : string.Empty;
                    sb.AppendLine($"{member.AccountName}{nestedNotation}");
                    sb.AppendLine($"\t{member.DisplayName}");
                    sb.AppendLine($"\t{member.TypeString}");
                    sb.AppendLine($"\t{member.SidString}");
                }
            }
            else
            {
                // Each section prints "(None)" when it is empty, so the export always has the same
                // section layout.
                sb.AppendLine("(None)");
            }
            sb.AppendLine();
            sb.AppendLine("-------------------------");
            sb.AppendLine($"Is Member Of [{MemberOf.Count}]");
            sb.AppendLine("-------------------------");
            if (MemberOf.Count > 0)
            {
                foreach (var group in MemberOf)
                {
                    sb.AppendLine($"{group.AccountName}");
                    sb.AppendLine($"\t{group.DisplayName}");
                    // This prints the group's raw Description, without the NotSet fallback, so an
                    // empty description gives a line holding only a tab.
                    sb.AppendLine($"\t{group.Description}");
                    sb.AppendLine($"\t{group.SidString}");
                }
            }
            else
            {
                sb.AppendLine("(None)");
            }
            sb.AppendLine();
            sb.AppendLine("-------------------------");
            // The total is the long sum of every rule's count, so rules granting 3 and 5 show
            // "Total grants: 8". N0 adds group separators that follow the current culture, for
            // example 12,345 under en-US.
            sb.AppendLine($"Permission Stats [{FilterStats.Count}] (Total grants: {StatCount:N0})");
            sb.AppendLine("-------------------------");
            if (FilterStats.Count > 0)
            {
                foreach (var stat in FilterStats)
                {
                    sb.AppendLine($"{stat.Description} (Count: {stat.Count:N0}) ");
                }
            }
            else
            {
                sb.AppendLine("(None)");
            }
            sb.AppendLine();
            sb.AppendLine("-------------------------");
            return sb.ToString();
        }
    }

    public PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType Type => _principal.Type;

    #endregion
}
