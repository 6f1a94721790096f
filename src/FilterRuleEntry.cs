/*
 * Holds one filter preset, the security principal it concerns and a running count. Its description
 * and category are read from attributes on the preset's enum value.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
public sealed class FilterRuleEntry {
    private long count;
    private FilterRulePreset preset;
    private SecurityPrincipalDetails principal;
    public FilterRuleEntry() {
    }
    public FilterRulePreset GetPreset() {
        return preset;
    }
    public void SetPreset(FilterRulePreset value) {
        preset = value;
    }
    public SecurityPrincipalDetails GetPrincipal() {
        return principal;
    }
    public void SetPrincipal(SecurityPrincipalDetails value) {
        principal = value;
    }
    public long Count {
        get {
            return count;
        }
        set {
            count = value;
        }
    }
    /// <summary>
    /// Interlocked.Add performs the addition atomically, so concurrent callers do not lose
    /// increments. The Count setter is a plain assignment.
    /// </summary>
    public void AddToCount(long amount) {
        Interlocked.Add(ref count, amount);
    }
    public string Description {
        get {
            return EnumHelper.GetEnumDescription(GetPreset());
        }
    }
    public FilterRuleCategory Category {
        get {
            return EnumHelper.GetAttribute<FilterRuleCategoryAttribute>(GetPreset()).Category;
        }
    }
}
