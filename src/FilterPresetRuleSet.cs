/*
 * Holds small report data types and the table that turns each filter preset into concrete filter
 * rules. ReportTable carries a list of values and a list of value groups. ScanTarget is a
 * value-type triple with field-by-field equality and a text form. FilterPresetCatalog lists the
 * FilterRulePreset values. Through ApplyPreset it appends the rules for a chosen preset to a
 * FilterRuleGroup by calling PermissionFilterRules helpers. CreateGroup wraps that in a fresh
 * group whose rules are combined with And.
 */
using System.Text;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
/// <summary>
/// Getters return the stored lists themselves and setters keep the caller's lists, so a change made
/// through either side is seen by the other.
/// </summary>
public sealed class ReportTable {
    private List<string> values = [];
    private List<List<string>> groups = [];
    public ReportTable() {
    }
    public List<string> GetValues() {
        return values;
    }
    public void SetValues(List<string> value) {
        values = value;
    }
    public List<List<string>> GetGroups() {
        return groups;
    }
    public void SetGroups(List<List<string>> value) {
        groups = value;
    }
}
/// <summary>
/// Because this is a struct, assignment and argument passing copy all three fields. A setter called
/// on a copy, such as one read from a list indexer, leaves the stored element unchanged.
/// </summary>
public struct ScanTarget: IEquatable<ScanTarget> {
    private string name;
    private int count;
    private bool enabled;
    /// <summary>
    /// enabled is false when only name and count are passed.
    /// </summary>
    public ScanTarget(string name, int count, bool enabled = false) {
        this.name = name;
        this.count = count;
        this.enabled = enabled;
    }
    public string GetName() {
        return name;
    }
    public void SetName(string value) {
        name = value;
    }
    public int GetCount() {
        return count;
    }
    public void SetCount(int value) {
        count = value;
    }
    public bool IsEnabled() {
        return enabled;
    }
    public void SetEnabled(bool value) {
        enabled = value;
    }
    public override string ToString() {
        StringBuilder builder = new StringBuilder(ResourceStringLoader.GetString(401139870));
        builder.Append(ResourceStringLoader.GetString(401139673));
        // PrintMembers always returns true, so a space is always written before the closing brace.
        if (PrintMembers(builder)) {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
    private bool PrintMembers(StringBuilder builder) {
        // Writes name, count and enabled in that order, each preceded by its own resource label. A
        // null name appends nothing.
        builder.Append(ResourceStringLoader.GetString(401135473));
        builder.Append(GetName());
        builder.Append(ResourceStringLoader.GetString(401135456));
        builder.Append(GetCount().ToString());
        builder.Append(ResourceStringLoader.GetString(401135453));
        builder.Append(IsEnabled().ToString());
        return true;
    }
    /// <summary>
    /// != is defined through ==, and == through Equals, so all three comparisons agree.
    /// </summary>
    public static bool operator !=(ScanTarget left, ScanTarget right) {
        return !(left == right);
    }
    public static bool operator ==(ScanTarget left, ScanTarget right) {
        return left.Equals(right);
    }
    public override int GetHashCode() {
        // Combines the three field hashes in a fixed order by multiply-and-add, so targets that
        // are equal get the same hash. A null name contributes 0.
        return (EqualityComparer<string>.Default.GetHashCode(name) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(count)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(enabled);
    }
    public override bool Equals(object? obj) {
        // A boxed ScanTarget compares by fields. Any other type, or null, gives false.
        return obj is ScanTarget && Equals((ScanTarget)obj);
    }
    public bool Equals(ScanTarget other) {
        return EqualityComparer<string>.Default.Equals(name, other.name) && EqualityComparer<int>.Default.Equals(count, other.count) && EqualityComparer<bool>.Default.Equals(enabled, other.enabled);
    }
    /// <summary>
    /// Allows var (name, count, enabled) = target, taking each value from its getter.
    /// </summary>
    public void Deconstruct(out string name, out int count, out bool enabled) {
        name = GetName();
        count = GetCount();
        enabled = IsEnabled();
    }
}
public sealed class FilterPresetCatalog {
    public FilterPresetCatalog() {
    }
    /// <summary>
    /// Takes every enum value, in the order Enum.GetValues returns them, once when the type
    /// initializes.
    /// </summary>
    public static readonly List<FilterRulePreset> AllPresets = [
        ..Enum.GetValues<FilterRulePreset>()
    ];
    /// <summary>
    /// Lazy creates the shared catalog on the first GetInstance call, and later calls return that
    /// same object. In its default mode, concurrent first calls still build only one instance.
    /// </summary>
    private static readonly Lazy<FilterPresetCatalog> lazyInstance = new Lazy<FilterPresetCatalog>(() => new FilterPresetCatalog());
    public static FilterPresetCatalog GetInstance() {
        return lazyInstance.Value;
    }
    /// <summary>
    /// Appends rules to group without clearing it, so applying two presets to one group accumulates
    /// both sets. How those rules combine is set by the group's own FilterLogicalOperator.
    /// </summary>
    public static void ApplyPreset(FilterRulePreset preset, FilterRuleGroup group) {
        switch (preset) {
        case FilterRulePreset.FoldersWithPermissionsNotMatchingParent:
            // The three parent-comparison presets each add one boolean rule expecting false, and
            // they differ in criterion and field flags. This one uses the inclusive criterion with
            // only FieldAllow, FieldRights and FieldSid.
            PermissionFilterRules.AddBooleanRuleWithOptions(group, FilterCriteria.PermissionsMatchParentInclusive, false, FilterPermsMatchFields.FieldAllow | FilterPermsMatchFields.FieldRights | FilterPermsMatchFields.FieldSid);
            return;
        case FilterRulePreset.FoldersWithInconsistentInheritedPermissions:
            // This preset uses the same flags as the stale-inherited preset below, including
            // FieldScope and InheritedOnly, but with the non-inclusive PermissionsMatchParent
            // criterion.
            PermissionFilterRules.AddBooleanRuleWithOptions(group, FilterCriteria.PermissionsMatchParent, false, FilterPermsMatchFields.FieldScope | FilterPermsMatchFields.FieldAllow | FilterPermsMatchFields.FieldRights | FilterPermsMatchFields.FieldSid | FilterPermsMatchFields.InheritedOnly);
            return;
        case FilterRulePreset.FoldersWithStaleInheritedPermissions:
            PermissionFilterRules.AddBooleanRuleWithOptions(group, FilterCriteria.PermissionsMatchParentInclusive, false, FilterPermsMatchFields.FieldScope | FilterPermsMatchFields.FieldAllow | FilterPermsMatchFields.FieldRights | FilterPermsMatchFields.FieldSid | FilterPermsMatchFields.InheritedOnly);
            return;
        case FilterRulePreset.PermissionsUnresolvedAccounts:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.SidLookupFailed, true);
            return;
        case FilterRulePreset.FoldersNotInheritingPermissions:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.FolderInherits, false);
            return;
        case FilterRulePreset.NonInheritedPermissions:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsInherited, false);
            return;
        case FilterRulePreset.PermissionsExplicitlyAllowingAccess:
            // Two-rule presets first add IsInherited = false. In a group built by CreateGroup,
            // which uses And, an entry must satisfy both rules.
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsInherited, false);
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.PermissionsAllowAccess, true);
            return;
        case FilterRulePreset.PermissionsExplicitlyDenyingAccess:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsInherited, false);
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.PermissionsDenyAccess, true);
            return;
        case FilterRulePreset.PermissionsNotWellKnownSids:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.SidWellKnown, false);
            return;
        case FilterRulePreset.PermissionsAllowingFullControlEveryone:
            PermissionFilterRules.AddEveryoneSidRules(group);
            return;
        case FilterRulePreset.PermissionsAllowingLocalAdminAccounts:
            PermissionFilterRules.AddLocalAdminsRules(group);
            return;
        case FilterRulePreset.PermissionsAllowingDomainAdminAccounts:
            PermissionFilterRules.AddDomainAdminsRules(group);
            return;
        case FilterRulePreset.PermissionsExplicitlyReferencingAccount:
            // The three account-access presets differ only in this nullable argument: null here,
            // true and false below.
            PermissionFilterRules.AddAccessTypeRules(group, null);
            return;
        case FilterRulePreset.PermissionsExplicitlyAllowingAccountAccess:
            PermissionFilterRules.AddAccessTypeRules(group, new bool?(true));
            return;
        case FilterRulePreset.PermissionsExplicitlyDenyingAccountAccess:
            PermissionFilterRules.AddAccessTypeRules(group, new bool?(false));
            return;
        case FilterRulePreset.FoldersOwnedByAccount:
            PermissionFilterRules.AddEmptyValueRule(group, FilterCriteria.FolderOwner);
            return;
        case FilterRulePreset.PermissionsDisabledAccounts:
            PermissionFilterRules.AddNotInheritedRules(group);
            return;
        case FilterRulePreset.PermissionsAllowingAccountWrite:
            // Four presets share AddBasicPermissionMatchRules and differ only in the
            // BasicPermissionType passed: Write, FullControl, Read or Modify.
            PermissionFilterRules.AddBasicPermissionMatchRules(group, BasicPermissionType.Write);
            return;
        case FilterRulePreset.PermissionsAllowingAccountFullControl:
            PermissionFilterRules.AddBasicPermissionMatchRules(group, BasicPermissionType.FullControl);
            return;
        case FilterRulePreset.PermissionsExplicitlyReferencingUsers:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsInherited, false);
            PermissionFilterRules.AddCorePrincipalTypes(group);
            return;
        case FilterRulePreset.PermissionsExplicitlyReferencingGroups:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsInherited, false);
            PermissionFilterRules.AddPrincipalTypeRule(group, SecurityPrincipalDetails.PrincipalType.Group);
            return;
        case FilterRulePreset.PermissionsReferencingServiceAccounts:
            PermissionFilterRules.AddExtendedPrincipalTypes(group);
            return;
        case FilterRulePreset.PermissionsAllowingAnonymousAccess:
            PermissionFilterRules.AddAnonymousLogonRules(group);
            return;
        case FilterRulePreset.PermissionsAllowingGuestAccess:
            PermissionFilterRules.AddGuestAccessRules(group);
            return;
        case FilterRulePreset.PermissionsReferencingComputerAccounts:
            PermissionFilterRules.AddAlternatePrincipalTypes(group);
            return;
        case FilterRulePreset.PermissionsWithSpecialPermissions:
            PermissionFilterRules.AddSpecialPermissionRule(group);
            return;
        case FilterRulePreset.PermissionsReferencingEmptyGroups:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.GroupEmpty, true);
            return;
        case FilterRulePreset.PermissionsWithHistoricalSids:
            PermissionFilterRules.AddBooleanRule(group, FilterCriteria.IsHistoricalSid, true);
            return;
        case FilterRulePreset.PermissionsAllowingAccountRead:
            PermissionFilterRules.AddBasicPermissionMatchRules(group, BasicPermissionType.Read);
            return;
        case FilterRulePreset.PermissionsAllowingAccountModify:
            PermissionFilterRules.AddBasicPermissionMatchRules(group, BasicPermissionType.Modify);
            return;
        default:
            // Any preset value without a case, including an integer cast outside the enum, throws
            // instead of leaving group unchanged.
            throw new ArgumentOutOfRangeException(ResourceStringLoader.GetString(401136667), preset, null);
        }
    }
    public static FilterRuleGroup CreateGroup(FilterRulePreset preset) {
        // A new group starts with And, so each rule the preset adds narrows what matches.
        FilterRuleGroup group = new FilterRuleGroup {
            FilterLogicalOperator = FilterLogicalOperator.And
        };
        ApplyPreset(preset, group);
        return group;
    }
}
