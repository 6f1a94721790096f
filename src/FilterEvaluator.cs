/*
 * Finds or counts the nodes that match a filter rule group, in the order PermissionsStore
 * enumerates its visible nodes. A preset becomes a rule group through FilterPresetCatalog.
 * Recommended presets match folders and all other presets match access entries. CheckEntry hands
 * access entries to FilterEvaluator2.MatchesGroup. Folders go through CheckFolder, which joins
 * folder-level criteria under the group's And or Or operator. FindItem moves forward or backward
 * from an entry and wraps around at either end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Model;
using Views;

public sealed class FilterEvaluator
{
    public FilterEvaluator()
    {
    }
    /// <summary>
    /// Lazy builds the instance on the first GetInstance call and is thread-safe in its default
    /// mode. The class holds no state, and its constructor is public, so other instances can still
    /// be made.
    /// </summary>
    private static readonly System.Lazy<FilterEvaluator> _lazyInstance = new System.Lazy<FilterEvaluator>(() => new FilterEvaluator());
    public static FilterEvaluator GetInstance()
    {
        return _lazyInstance.Value;
    }
    /// <summary>
    /// A recommended preset searches folders only, and any other preset searches access entries
    /// only.
    /// </summary>
    public object? FindItem(object? entry, FilterRulePresetItem preset, NavigationDirection direction)
    {
        FilterRuleGroup filterRules = 
            FilterPresetCatalog.CreateGroup(preset.GetPreset());

        return FindItem(entry, filterRules, direction, 
            preset.IsRecommended(), !preset.IsRecommended());
    }

    /// <summary>
    /// Next returns the first match after the entry, or else the first match overall. Previous
    /// returns the last match before the entry, or else the last match overall. With matches A, B,
    /// C and entry B, Next gives C and Previous gives A. With entry C, Next wraps to A. A null
    /// entry, or one that is never enumerated, gives the first match for Next and the last match
    /// for Previous.
    /// </summary>
    public object? FindItem(object? entry, FilterRuleGroup filterRules, NavigationDirection direction, 
        bool includeFolders, bool includeAccessEntries)
    {
        bool pastEntry = entry == null;
        object? candidate = null;
        object? wrapCandidate = null;

        foreach (object current in PermissionsStore.GetInstance().EnumerateVisibleNodes(includeAccessEntries || entry is AccessEntry))
        {
            // The entry itself is skipped; everything enumerated after it lies past the entry.
            if (!pastEntry && current == entry)
            {
                pastEntry = true;
                continue;
            }

            if (current is FolderNode && !includeFolders) continue;
            if (current is AccessEntry && !includeAccessEntries) continue;

            if (!CheckEntry(current, filterRules))
            {
                continue;
            }

            if (direction == NavigationDirection.Next)
            {
                if (pastEntry)
                {
                    return current;
                }

                // Keep the first match so the search can wrap around to the start.
                if (candidate == null)
                {
                    candidate = current;
                }
            }
            else
            {
                if (!pastEntry)
                {
                    // Last match before the entry.
                    candidate = current;
                }
                else
                {
                    // Last match overall, used to wrap around to the end.
                    wrapCandidate = current;
                }
            }
        }

        if (direction != NavigationDirection.Next && candidate == null)
        {
            return wrapCandidate;
        }

        // When Next reaches this line, nothing matched past the entry, so the result is the first
        // match before it, or null.
        return candidate;
    }

    public int CountItems(FilterRulePresetItem preset)
    {
        FilterRuleGroup filterRules =
            FilterPresetCatalog.CreateGroup(preset.GetPreset());

        int returnCount = 0;

        // Access entries are enumerated only for presets that count them.
        foreach (object current in PermissionsStore.GetInstance().EnumerateVisibleNodes(!preset.IsRecommended()))
        {
            if (preset.IsRecommended() && !(current is FolderNode)) continue;
            if (!preset.IsRecommended() && !(current is AccessEntry)) continue;

            if (CheckEntry(current, filterRules))
            {
                returnCount++;
            }
        }

        return returnCount;
    }

    private static bool CheckEntry(object? entry, FilterRuleGroup filterRules)
    {
        if (entry is AccessEntry accessEntry)
        {
            return FilterEvaluator2.MatchesGroup(accessEntry, filterRules, null);
        }
        else if (entry is FolderNode folderEntry)
        {
            return CheckFolder(folderEntry, filterRules);
        }

        // Any node that is neither an access entry nor a folder counts as no match.
        return false;
    }

    /// <summary>
    /// And stops with false at the first failing rule, and Or stops with true at the first passing
    /// rule. If the loop finishes, And gives true and every other operator gives false. So an empty
    /// rule list passes under And and fails under Or.
    /// </summary>
    private static bool CheckFolder(FolderNode folderEntry, FilterRuleGroup filterRules)
    {
        foreach (FilterRule filterRule in filterRules.ChildRules)
        {
            bool result;
            switch (filterRule.FilterCriteria)
            {
                case FilterCriteria.FolderInherits:
                    result = CheckBoolRule(folderEntry.IsInherited, filterRule);
                    break;
                case FilterCriteria.FolderHasExplicitPermissions:
                    result = CheckBoolRule(folderEntry.ExplicitPermissionsCount > 0, filterRule);
                    break;
                case FilterCriteria.FolderOwner:
                    result = CheckStringRule(folderEntry.Owner, filterRule);
                    break;
                case FilterCriteria.FolderOwnerSid:
                    result = CheckStringRule(folderEntry.OwnerPrincipal?.SidString, filterRule);
                    break;
                case FilterCriteria.PermissionsMatchParent:
                    // If FilterOptions.Value is not a FilterPermsMatchFields, the as cast passes
                    // null. The two criteria differ only in the first argument.
                    result = CheckBoolRule(folderEntry.MatchesPermissionFilter(true, filterRule.FilterOptions.Value as FilterPermsMatchFields?), filterRule);
                    break;
                case FilterCriteria.PermissionsMatchParentInclusive:
                    result = CheckBoolRule(folderEntry.MatchesPermissionFilter(false, filterRule.FilterOptions.Value as FilterPermsMatchFields?), filterRule);
                    break;
                default:
                    // A rule with no folder-level criterion passes when any of the folder's
                    // permission nodes matches the whole group, not just this one rule.
                    result = folderEntry.HasPermissionsNodes &&
                        folderEntry.PermissionsNodes.Any(permNode => FilterEvaluator2.MatchesGroup(permNode, filterRules, null));
                    break;
            }

            if (filterRules.FilterLogicalOperator == FilterLogicalOperator.And && !result)
            {
                return false;
            }

            if (filterRules.FilterLogicalOperator == FilterLogicalOperator.Or && result)
            {
                return true;
            }
        }

        return filterRules.FilterLogicalOperator == FilterLogicalOperator.And;
    }

    private static bool CheckBoolRule(bool value, FilterRule filterRule)
    {
        // FilterValue.Value must hold a boxed bool, or the cast throws. Any operator other than
        // IsEqualTo inverts the comparison.
        bool expected = (bool)filterRule.FilterValue.Value;

        if (filterRule.FilterOperator != FilterOperator.IsEqualTo)
        {
            return value != expected;
        }

        return value == expected;
    }

    /// <summary>
    /// Comparisons are ordinal and ignore case, and two nulls count as equal. For Contains, a null
    /// value never matches, while a null expected value is treated as empty, so any non-null value
    /// matches. Any other operator returns false.
    /// </summary>
    private static bool CheckStringRule(string? value, FilterRule filterRule)
    {
        string? expected = (string?)filterRule.FilterValue.Value;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.IsEqualTo:
                return string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);
            case FilterOperator.IsNotEqualTo:
                return !string.Equals(value, expected, StringComparison.OrdinalIgnoreCase);
            case FilterOperator.Contains:
                return value?.Contains(expected ?? string.Empty, StringComparison.OrdinalIgnoreCase) ?? false;
            default:
                return false;
        }
    }
}
