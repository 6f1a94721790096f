using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.ObjectPool;

using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

using Views;

/// <summary>
/// Represents a class that builds the rule groups of the filter rule presets and keeps counts of the
/// access entries that match them, optionally per security principal.
/// </summary>
public sealed class FilterRuleCache
{
    /// <summary>
    /// Concurrent because Refresh may run for several folders at once and merge into the same
    /// totals.
    /// </summary>
    private readonly ConcurrentDictionary<PresetPrincipalKey, FilterRuleEntry> _rulesWithCountCache = new();

    /// <summary>
    /// Only read after the constructor finishes, so a plain Dictionary is enough as long as nothing
    /// else writes to it.
    /// </summary>
    private readonly Dictionary<FilterRulePreset, (FilterRuleGroup, bool)> _orderedFilterRuleGroups = new();

    public FilterRuleCache() => BuildRuleGroups();

    /// <summary>
    /// Gets an ObjectPool instance of <see cref="Dictionary{TKey, TValue}"/>.
    /// </summary>
    private static readonly DefaultObjectPool<Dictionary<PresetPrincipalKey, int>> CountsPool = new(new DictionaryPoolPolicy(), 32);

    /// <summary>
    /// Returns a set of <see cref="FilterRuleEntry"/> objects. Call <see cref="EnumerateEntries"/> to
    /// retrieve them for a specific security principal.
    /// </summary>
    public IEnumerable<FilterRuleEntry> GetGeneralEntries() => _rulesWithCountCache.Where(e => e.Value.Category != FilterRuleCategory.TargetsAccount).Select(e => e.Value);

    /// <summary>
    /// Returns the entries for the specified security principal, with a zero count for each account rule
    /// that has no entry yet.
    /// </summary>
    public IEnumerable<FilterRuleEntry> EnumerateEntries(SecurityPrincipalDetails principal)
    {
        // Yields entries in catalog order, so the order callers see is stable across principals.
        foreach (FilterRulePreset filterRulePreset in FilterPresetCatalog.AllPresets)
        {
            FilterRuleEntry? filterRuleWithCount = GetEntry(filterRulePreset, principal);
            if (filterRuleWithCount != null)
            {
                yield return filterRuleWithCount;
            }
            else if (filterRulePreset.GetAttribute<FilterRuleCategoryAttribute>().Category == FilterRuleCategory.TargetsAccount)
            {
                FilterRuleEntry emptyEntry = new();
                emptyEntry.SetPreset(filterRulePreset);
                emptyEntry.SetPrincipal(principal);
                emptyEntry.Count = 0;
                yield return emptyEntry;
            }
        }
    }

    /// <summary>
    /// Gets a <see cref="FilterRuleEntry"/> instance for the specified <paramref name="preset"/>
    /// and <paramref name="principal"/>, if one exists; or <c>null</c>, otherwise.
    /// </summary>
    /// <param name="preset">An instance of the <see cref="FilterRulePreset"/> type.</param>
    /// <param name="principal"><see cref="SecurityPrincipalDetails"/> that is the target of the count</param>
    /// <returns>a <see cref="FilterRuleEntry"/> instance for the specified <paramref name="preset"/>
    /// and <paramref name="principal"/>, if one exists; or <c>null</c>, otherwise.</returns>
    public FilterRuleEntry? GetEntry(FilterRulePreset preset, SecurityPrincipalDetails? principal) => _rulesWithCountCache.GetValueOrDefault<PresetPrincipalKey, FilterRuleEntry>(new PresetPrincipalKey(preset, principal));

    /// <summary>
    /// Creates a <see cref="FilterRuleGroup"/> for each preset that doesn't have one yet.
    /// </summary>
    private void BuildRuleGroups()
    {
        foreach (FilterRulePreset filterRulePreset in FilterPresetCatalog.AllPresets)
        {
            // Makes repeated calls harmless: presets that already have a group are never rebuilt.
            if (_orderedFilterRuleGroups.ContainsKey(filterRulePreset))
            {
                continue;
            }

            FilterRuleGroup filterRuleGroup = new();

            // The flag is stored with the group so Refresh does not need to read the attribute
            // again for every access entry.
            bool hasTarget = filterRulePreset.GetAttribute<FilterRuleCategoryAttribute>().Category == FilterRuleCategory.TargetsAccount;

            if (hasTarget)
            {
                ApplyAccountPreset(filterRulePreset, filterRuleGroup);
            }
            else
            {
                FilterPresetCatalog.ApplyPreset(filterRulePreset, filterRuleGroup);
            }

            _orderedFilterRuleGroups[filterRulePreset] = (filterRuleGroup, hasTarget);
        }
    }

    /// <summary>Updates the rule for this <paramref name="filterRulePreset"/>.</summary>
    /// <param name="filterRulePreset">The preset that the current group is being created for.</param>
    /// <param name="filterRuleGroup">The passed FilterRuleGroup.</param>
    private static void ApplyAccountPreset(FilterRulePreset filterRulePreset, FilterRuleGroup filterRuleGroup)
    {
        switch (filterRulePreset)
        {
            case FilterRulePreset.PermissionsExplicitlyReferencingAccount:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.IsInherited, false);
                // The empty principal value is a placeholder that SubstitutePrincipal later
                // replaces with a SID; it must stay an empty string for that swap to find it.
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.PermissionsExplicitlyAllowingAccountAccess:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.IsInherited, false);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.PermissionsExplicitlyDenyingAccountAccess:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsDenyAccess, true);
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.IsInherited, false);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.PermissionsAllowingAccountWrite:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
                PermissionFilterRules.AddBasicPermissionRules(filterRuleGroup, BasicPermissionType.Write);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.PermissionsAllowingAccountFullControl:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.PermissionsBasic, FilterOperator.Contains, new FilterValue(BasicPermissionType.FullControl), FilterCriteria.PermissionBasic));
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.FoldersOwnedByAccount:
            {
                // Ownership compares against the descriptor owner instead of the principal;
                // Refresh skips this preset and CountOwner counts it instead.
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.FolderOwnerSid));
                break;
            }
            case FilterRulePreset.PermissionsAllowingAccountRead:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
                PermissionFilterRules.AddBasicPermissionRules(filterRuleGroup, BasicPermissionType.Read);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            case FilterRulePreset.PermissionsAllowingAccountModify:
            {
                PermissionFilterRules.AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
                PermissionFilterRules.AddBasicPermissionRules(filterRuleGroup, BasicPermissionType.Modify);
                filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountSid));
                break;
            }
            default:
            {
                // Any new account-category preset must get a case here, or BuildRuleGroups throws
                // from the constructor.
                throw new ArgumentOutOfRangeException(nameof(filterRulePreset), filterRulePreset, "Unexpected value.");
            }
        }
    }

    /// <summary>Counts the entries of the specified folder that match each preset and adds the counts to the
    /// collection stored in this instance. You can later retrieve the populated collection by calling
    /// <see cref="GetGeneralEntries"/>.</summary>
    public void Refresh(FolderNode folder, SecurityPrincipalCache principalCache)
    {
        // The pooled dictionary must be empty when it is taken; DictionaryPoolPolicy is expected
        // to clear it when it is returned.
        Dictionary<PresetPrincipalKey, int> ruleCounts = CountsPool.Get();
        CountOwner(folder, principalCache, ruleCounts);

        // A folder's owner adds 1 to FoldersOwnedByAccount once, however many access entries the
        // folder has.
        foreach (AccessEntry aclEntry in folder.EnumerateVisibleItems(false, false, false))
        {
            // If the SID is not cached, the principal stays null and only the general presets can
            // count this entry.
            principalCache.TryGetBySidText(aclEntry.SidString, out SecurityPrincipalDetails? targetSecurityPrincipal);

            foreach ((FilterRulePreset filterRulePreset, (FilterRuleGroup? filterRuleGroup, bool hasTarget)) in _orderedFilterRuleGroups)
            {
                // Ownership does not depend on access entries, so evaluating it per entry would
                // count one folder several times.
                if (filterRulePreset == FilterRulePreset.FoldersOwnedByAccount)
                {
                    continue;
                }

                if (hasTarget)
                {
                    // The account rule is evaluated against the entry's own SID, so an entry
                    // counts only toward the principal it names.
                    if (targetSecurityPrincipal is not null && FilterEvaluator2.MatchesGroup(aclEntry, filterRuleGroup, targetSecurityPrincipal.SidString))
                    {
                        PresetPrincipalKey key = new(filterRulePreset, targetSecurityPrincipal);
                        ruleCounts.TryGetValue(key, out int count);
                        // A missing key reads as 0, so the first match stores 1.
                        ruleCounts[key] = count + 1;
                    }
                }
                else
                {
                    PresetPrincipalKey key = new(filterRulePreset, null);
                    if (FilterEvaluator2.MatchesGroup(aclEntry, filterRuleGroup, null))
                    {
                        ruleCounts.TryGetValue(key, out int count);
                        ruleCounts[key] = count + 1;
                    }
                }
            }
        }

        // Counts are added to the running totals rather than replacing them. For example, 3
        // matches from an earlier folder plus 2 from this one give 5.
        foreach (KeyValuePair<PresetPrincipalKey, int> kvp in ruleCounts)
        {
            FilterRuleEntry newEntry = new();
            newEntry.SetPreset(kvp.Key.GetPreset());
            newEntry.SetPrincipal(kvp.Key.GetPrincipal());
            newEntry.Count = kvp.Value;

            _ = _rulesWithCountCache.AddOrUpdate(kvp.Key, newEntry, (_, drwc) =>
            {
                drwc.AddToCount(kvp.Value);

                return drwc;
            });
        }

        // Return the dictionary only after the merge finishes; returning it earlier could let
        // another caller clear or fill it while it is still being read.
        CountsPool.Return(ruleCounts);
    }

    private static void CountOwner(FolderNode folder, SecurityPrincipalCache principalCache, Dictionary<PresetPrincipalKey, int> ruleCounts)
    {
        if (folder.OwnerPrincipal is null)
        {
            return;
        }

        // Owners whose SID is not in the cache are not counted at all.
        string? sidString = folder.OwnerPrincipal.SidString;
        if (principalCache.TryGetBySidText(sidString, out SecurityPrincipalDetails? targetSecurityPrincipal))
        {
            PresetPrincipalKey key = new(FilterRulePreset.FoldersOwnedByAccount, targetSecurityPrincipal);
            ruleCounts.TryGetValue(key, out int count);
            ruleCounts[key] = count + 1;
        }
    }

    /// <summary>
    /// Clears the set of <see cref="FilterRuleEntry"/> objects stored in this
    /// instance.
    /// </summary>
    public void ClearEntries() => _rulesWithCountCache.Clear();

    /// <summary>
    /// Builds the <see cref="FilterRuleGroup"/> of the entry's preset, with the entry's security principal
    /// filled in.
    /// </summary>
    public static FilterRuleGroup BuildRuleGroup(FilterRuleEntry e)
    {
        // Only account entries carry a principal; a general entry has nothing to substitute and is
        // rejected here.
        if (e.GetPrincipal() is null)
        {
            throw new ArgumentException("Unexpectedly null.", nameof(e));
        }

        FilterRuleGroup group = new();

        string sidString = e.GetPrincipal().SidString;
        // The group is rebuilt with the placeholders in place so the cached groups in
        // _orderedFilterRuleGroups stay unchanged.
        ApplyAccountPreset(e.GetPreset(), group);
        SubstitutePrincipal(group, sidString);

        return group;
    }

    /// <summary>
    /// Walks nested groups recursively; string rules whose value is not empty are left untouched.
    /// </summary>
    private static void SubstitutePrincipal(FilterRuleGroup group, string sidString)
    {
        foreach (FilterRule currentRule in group.ChildRules)
        {
            if (currentRule.FilterDataType != FilterDataType.String)
            {
                continue;
            }

            // Check all value rules that are string fields for an empty string,
            // which indicates that the value rule was created by ApplyAccountPreset()

            if (currentRule.FilterValue.Value is string val && string.IsNullOrEmpty(val))
            {
                // Substitute the empty string with this case's associated principal

                currentRule.FilterValue = new FilterValue(sidString);
            }
        }

        foreach (FilterRuleGroup childRuleGroup in group.ChildGroups)
        {
            SubstitutePrincipal(childRuleGroup, sidString);
        }
    }
}
