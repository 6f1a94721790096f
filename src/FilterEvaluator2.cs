/*
 * Decides whether an access entry passes a tree of filter rules. MatchesGroup walks a rule group,
 * checking the group's own rules before its child groups and recursing into those. For AND it
 * stops at the first failure, and for OR it stops at the first success. Each rule is routed by its
 * criteria to one of three checks: a group-member check, a folder permission list check, or a
 * typed Compare overload that first requires the rule's data type to fit and then applies the
 * operator. String tests go through MatchesString and MatchesSpan, which trim, ignore case and
 * treat pipe-separated patterns as alternatives. The optional changedFilterValue passes unchanged
 * through the recursion and, where it is read, replaces the rule's own string value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Corvus.Globbing;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using Views;

public static class FilterEvaluator2
{
    /// <summary>
    /// Determines whether a node satisfies a filter rule group.
    /// </summary>
    /// <param name="node">Node to test.</param>
    /// <param name="filterRuleGroup">Rule group to evaluate.</param>
    /// <returns>
    /// <c>true</c> if the node satisfies the rule group (ALL rules when AND, ANY when OR);
    /// otherwise <c>false</c>.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool MatchesGroup(AccessEntry node, FilterRuleGroup filterRuleGroup, string changedFilterValue)
    {
        // Evaluates one rule against the node and changedFilterValue captured from the enclosing
        // MatchesGroup call.
        bool matchesFilterRule(FilterRule filterRule)
        {
            // If we're filtering on group members (or nested accounts in a domain group) and the rule calls for this, call the group member filter routine
            if (node is PermissionsNode nodeGM && filterRule.RequiresGroupMemberMatching())
            {
                // Group-member criteria leave here for PermissionsNode entries, so they never
                // reach the switch below.
                return FilterEvaluator2.MatchesGroupMembers(nodeGM, filterRule, changedFilterValue);
            }

            // Otherwise handle the filtering itself
            var filterCriteria = filterRule.FilterCriteria;

            // Each criterion reads one property of the node, its principal or its parent folder
            // (node.Parent) and passes it, with the rule's value, to the Compare overload of that
            // type. The cast of FilterValue.Value must fit the criterion, or unboxing throws
            // InvalidCastException.
            switch (filterCriteria)
            {
                case FilterCriteria.AccountName:
                    return FilterEvaluator2.Compare(filterRule, node.AccountName, (string)filterRule.FilterValue.Value);

                case FilterCriteria.DisplayName:
                    return FilterEvaluator2.Compare(filterRule, node.DisplayName, (string)filterRule.FilterValue.Value);

                case FilterCriteria.FolderPermissionsList:
                    return FilterEvaluator2.MatchesFolderPermissionsList(node, filterRule, changedFilterValue);

                case FilterCriteria.AccountSid:
                    // A non-null changedFilterValue takes precedence over the stored SID.
                    // AccountName and DisplayName above ignore it.
                    return FilterEvaluator2.Compare(filterRule, node.SidString, changedFilterValue ?? (string)filterRule.FilterValue.Value);

                case FilterCriteria.AccountType:
                    return FilterEvaluator2.Compare(filterRule, node.GetPrincipal().Type, (SecurityPrincipalDetails.PrincipalType)filterRule.FilterValue.Value);

                case FilterCriteria.AccountEnabled:
                    return FilterEvaluator2.Compare(filterRule, node.IsPrincipalEnabled(), (bool)filterRule.FilterValue.Value);

                case FilterCriteria.ApplyScope:
                    return FilterEvaluator2.Compare(filterRule, node.GetApplyScope(), (ApplyScope)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionBasic:
                    // Rights and apply scope are first classified into basic permission flags, so
                    // the rule tests a basic permission level rather than raw rights.
                    return FilterEvaluator2.Compare(filterRule, PermissionMapper.ClassifyRights(node.GetRights(), node.GetApplyScope()), (BasicPermissionType)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionAdvanced:
                    // Only allow entries of the advanced list are passed on, so deny entries can
                    // never satisfy Contains.
                    return FilterEvaluator2.Compare(filterRule, FilterEvaluator2.GetAllowedEntries(node.AdvancedPermissionsList), (FileSystemRights)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionsMatchParent:
                    // Both parent-match criteria call the parent's MatchesPermissionFilter with
                    // fields taken from the rule's options. They differ only in the first
                    // argument: true here, false for the inclusive form.
                    return FilterEvaluator2.Compare(filterRule, node.Parent.MatchesPermissionFilter(true, FilterEvaluator2.GetMatchFields(filterRule)), (bool)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionsMatchParentInclusive:
                    return FilterEvaluator2.Compare(filterRule, node.Parent.MatchesPermissionFilter(false, FilterEvaluator2.GetMatchFields(filterRule)), (bool)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionsDenyAccess:
                    // Negating a bool? gives a lifted result, so when Allow is null both the deny
                    // and the allow checks see false rather than one of them seeing true.
                    return FilterEvaluator2.Compare(filterRule, !node.Allow ?? false, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.PermissionsAllowAccess:
                    return FilterEvaluator2.Compare(filterRule, node.Allow ?? false, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.IsInherited:
                    return FilterEvaluator2.Compare(filterRule, node.IsInherited, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.FolderInherits:
                    return FilterEvaluator2.Compare(filterRule, node.Parent.IsInherited, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.FolderHasExplicitPermissions:
                    // A count of zero or less means no explicit permissions.
                    return FilterEvaluator2.Compare(filterRule, node.Parent.ExplicitPermissionsCount > 0, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.FolderOwnerSid:
                {
                    string ownerSid = changedFilterValue ?? (string)filterRule.FilterValue.Value;

                    return FilterEvaluator2.Compare(filterRule, node.OwnerSid, ownerSid);
                }

                case FilterCriteria.HistoricalSid:
                {
                    string oldSid = changedFilterValue ?? (string)filterRule.FilterValue.Value;

                    return FilterEvaluator2.Compare(filterRule, node.HistoricalSidString, oldSid);
                }

                case FilterCriteria.IsHistoricalSid:
                    return FilterEvaluator2.Compare(filterRule, node.WasResolvedFromHistoricalSid, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.FolderOwner:
                {
                    string owner = changedFilterValue ?? (string)filterRule.FilterValue.Value;

                    return FilterEvaluator2.Compare(filterRule, node.Owner, owner);
                }

                case FilterCriteria.DomainNameDns:
                    return FilterEvaluator2.Compare(filterRule, node.GetPrincipal().DnsDomainname, (string)filterRule.FilterValue.Value);

                case FilterCriteria.DomainNameNetbios:
                    return FilterEvaluator2.Compare(filterRule, node.GetPrincipal().NetBiosDomainName, (string)filterRule.FilterValue.Value);

                case FilterCriteria.DomainSid:
                    // A SID without an account domain SID becomes an empty string, which
                    // MatchesString treats as matching only negated operators.
                    return FilterEvaluator2.Compare(filterRule, node.GetSid().AccountDomainSid?.ToString() ?? string.Empty, (string)filterRule.FilterValue.Value);

                case FilterCriteria.GroupEmpty:
                    // A principal that is not a group always yields false here, so IsEqualTo true
                    // selects only groups that lack members.
                    return FilterEvaluator2.Compare(filterRule, node.IsGroup && !node.HasGroupMembers, (bool)filterRule.FilterValue.Value);

                case FilterCriteria.SidLookupFailed:
                    // An account name equal, case-sensitively, to its own SID string is taken as a
                    // failed name lookup.
                    return FilterEvaluator2.Compare(filterRule, string.Equals(node.GetPrincipal().AccountName, node.GetPrincipal().SidString, StringComparison.Ordinal), (bool)filterRule.FilterValue.Value);

                case FilterCriteria.SidWellKnown:
                    return FilterEvaluator2.Compare(filterRule, node.GetPrincipal().IsWellKnownSid, (bool)filterRule.FilterValue.Value);

                default:
                    // Criteria not listed, including group-member criteria on a node that is not a
                    // PermissionsNode, throw instead of matching.
                    throw new InvalidEnumArgumentException();
            }
        }

        // Any operator other than And is evaluated as Or. Rules whose FilterValue.Value is null
        // are skipped: under AND they count as passed, and under OR they never produce a match.
        if (filterRuleGroup.FilterLogicalOperator == FilterLogicalOperator.And)
        {
            // AND semantics: the group is a match only if ALL rules and ALL subgroups match.
            for (int i = 0; i < filterRuleGroup.ChildRules.Count; i++)
            {
                FilterRule filterRule = filterRuleGroup.ChildRules[i];

                if (filterRule.FilterValue.Value != null)
                {
                    if (!matchesFilterRule(filterRule))
                    {
                        return false;
                    }
                }
            }

            // Subgroups are evaluated only after every own rule has passed, and each receives the
            // same node and changedFilterValue.
            for (int i = 0; i < filterRuleGroup.ChildGroups.Count; i++)
            {
                FilterRuleGroup childGroup = filterRuleGroup.ChildGroups[i];

                if (!FilterEvaluator2.MatchesGroup(node, childGroup, changedFilterValue))
                {
                    return false;
                }
            }

            // An AND group with no usable rules and no subgroups matches every node.
            return true;
        }
        else // FilterLogicalOperator.Or
        {
            // OR semantics: the group is a match if ANY rule or subgroup matches.
            for (int i = 0; i < filterRuleGroup.ChildRules.Count; i++)
            {
                FilterRule filterRule = filterRuleGroup.ChildRules[i];

                if (filterRule.FilterValue.Value != null)
                {
                    if (matchesFilterRule(filterRule))
                    {
                        return true;
                    }
                }
            }

            for (int i = 0; i < filterRuleGroup.ChildGroups.Count; i++)
            {
                FilterRuleGroup childGroup = filterRuleGroup.ChildGroups[i];

                if (FilterEvaluator2.MatchesGroup(node, childGroup, changedFilterValue))
                {
                    return true;
                }
            }

            // An OR group with no usable rules or subgroups matches nothing. For example, an empty
            // OR subgroup inside an AND parent makes the parent fail.
            return false;
        }
    }

    /// <summary>
    /// Options that are not a FilterPermsMatchFields value, including null, fall back to comparing
    /// all fields.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static FilterPermsMatchFields GetMatchFields(FilterRule e)
    {
        if (e.FilterOptions.Value is FilterPermsMatchFields fpmf)
        {
            return fpmf;
        }
        else
        {
            return FilterPermsMatchFields.All;
        }
    }

    /// <summary>
    /// The filter is lazy. It is enumerated by Any in the advanced Compare overload, which stops at
    /// the first allowed entry whose rights match.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static IEnumerable<PermissionEntry> GetAllowedEntries(IEnumerable<PermissionEntry> entries)
    {
        return entries.Where((PermissionEntry dacl) => dacl.Allow);
    }

    /// <summary>
    /// For a positive rule, this succeeds as soon as any member matches. For a negating rule, the
    /// loop returns false at the first member for which Compare is false, so every member must
    /// satisfy the negated test. Example: AccountNameInGroup IsNotEqualTo "bob" with members alice
    /// and bob fails at bob.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool MatchesGroupMembers(PermissionsNode groupNode, FilterRule filterRule, string changedFilterValue)
    {
        bool isNegating = filterRule.IsNegating();

        if (groupNode is null || !groupNode.HasGroupMembers)
        {
            // With no members, a negating rule passes and a positive rule fails, which is the same
            // outcome as an empty loop below.
            return isNegating;
        }

        // Despite its name, this list holds the member principals read from the node's principal.
        IReadOnlyList<SecurityPrincipalDetails> groups = groupNode.GetPrincipal().GroupMembers;
        FilterCriteria filterCriteria = filterRule.FilterCriteria;

        switch (filterCriteria)
        {
            case FilterCriteria.AccountNameInGroup:
            {
                string accountName = (string)filterRule.FilterValue.Value;

                foreach (SecurityPrincipalDetails group in groups)
                {
                    // Compare differs from isNegating only for a member that decides the outcome:
                    // a match for a positive rule, or a violation for a negating one.
                    if (FilterEvaluator2.Compare(filterRule, group.AccountName, accountName) != isNegating)
                    {
                        return !isNegating;
                    }
                }

                break;
            }

            case FilterCriteria.DisplayNameInGroup:
            {
                string displayName = (string)filterRule.FilterValue.Value;

                foreach (SecurityPrincipalDetails group in groups)
                {
                    if (FilterEvaluator2.Compare(filterRule, group.DisplayName, displayName) != isNegating)
                    {
                        return !isNegating;
                    }
                }

                break;
            }

            case FilterCriteria.AccountTypeInGroup:
            {
                SecurityPrincipalDetails.PrincipalType accountType = (SecurityPrincipalDetails.PrincipalType)filterRule.FilterValue.Value;

                foreach (SecurityPrincipalDetails group in groups)
                {
                    if (FilterEvaluator2.Compare(filterRule, group.Type, accountType) != isNegating)
                    {
                        return !isNegating;
                    }
                }

                break;
            }

            case FilterCriteria.AccountSidInGroup:
            {
                // Among the member criteria, only the SID criterion reads changedFilterValue.
                string accountSid = changedFilterValue ?? (string)filterRule.FilterValue.Value;

                foreach (SecurityPrincipalDetails group in groups)
                {
                    if (FilterEvaluator2.Compare(filterRule, group.SidString, accountSid) != isNegating)
                    {
                        return !isNegating;
                    }
                }

                break;
            }

            case FilterCriteria.AccountEnabledInGroup:
            {
                bool accountEnabled = (bool)filterRule.FilterValue.Value;

                foreach (SecurityPrincipalDetails group in groups)
                {
                    if (FilterEvaluator2.Compare(filterRule, group.IsEnabled, accountEnabled) != isNegating)
                    {
                        return !isNegating;
                    }
                }

                break;
            }
        }

        // Reached when no member decided the result or the criterion has no case here.
        return isNegating;
    }

    /// <summary>
    /// Determines whether the account in the filter appears in the permissions of the node's folder,
    /// either directly or as a member of an expanded group.
    /// </summary>
    /// <param name="node">Node whose folder is checked.</param>
    /// <param name="filterRule">Rule to evaluate.</param>
    /// <param name="changedFilterValue">Value that replaces the rule's filter value, if any.</param>
    /// <returns>
    /// <c>true</c> if the rule is satisfied;<br/>
    /// <c>false</c> otherwise.
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool MatchesFolderPermissionsList(AccessEntry node, FilterRule filterRule, string changedFilterValue)
    {
        // changedFilterValue replaces the rule value. A null rule value becomes empty, which only
        // equals entries whose compared fields are empty.
        string filterValue = changedFilterValue ?? Convert.ToString(filterRule.FilterValue.Value) ?? string.Empty;

        if (!node.Parent.HasPermissionsNodes)
        {
            // No ACEs means the account cannot be in the list;
            // This passes for DoesNotContain (absence implies doesn't contain).
            return filterRule.FilterOperator == FilterOperator.DoesNotContain;
        }

        // Scans the parent folder's ACE nodes in order and stops at the first hit. Names compare
        // ignoring case and SIDs compare ordinally. Any operator other than DoesNotContain acts as
        // Contains: a filter of "alice" against an entry named "ALICE" gives true for Contains and
        // false for DoesNotContain.
        for (int index = 0; index < node.Parent.PermissionsNodes.Count; index++)
        {
            PermissionsNode permsEntry = node.Parent.PermissionsNodes[index];

            // Check the primary account identity first (existing behavior).
            if (string.Equals(filterValue, permsEntry.AccountName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(filterValue, permsEntry.DisplayName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(filterValue, permsEntry.SidString, StringComparison.Ordinal))
            {
                return filterRule.FilterOperator != FilterOperator.DoesNotContain;
            }

            // For domain-group ACEs that have already been expanded, also check each
            // cached member.
            if (permsEntry.HasGroupMembers)
            {
                // Members are read only when the entry reports HasGroupMembers, so other groups
                // match solely by their own identity.
                foreach (SecurityPrincipalDetails member in permsEntry.GetPrincipal().GroupMembers)
                {
                    if (string.Equals(filterValue, member.AccountName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(filterValue, member.DisplayName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(filterValue, member.SidString, StringComparison.Ordinal))
                    {
                        return filterRule.FilterOperator != FilterOperator.DoesNotContain;
                    }
                }
            }
        }

        // No entry or member matched, so only DoesNotContain passes.
        return filterRule.FilterOperator == FilterOperator.DoesNotContain;
    }

    /// <summary>
    /// Lists the operators whose result is the inverse of the shared test in MatchesSpan.
    /// MatchesString uses this to flip results and to settle the empty-value case.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsNegatedOperator(FilterOperator e)
    {
        switch (e)
        {
            case FilterOperator.IsNotEqualTo:
            case FilterOperator.DoesNotContain:
            case FilterOperator.DoesNotBeginWith:
            case FilterOperator.DoesNotEndWith:
            case FilterOperator.DoesNotMatchWildcardPattern:
            {
                return true;
            }

            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Evaluates whether <paramref name="value"/> matches a filter definition.
    /// Supports <c>|</c>-delimited pipe-separated patterns as an implicit OR:
    /// the pattern matches when ANY sub-pattern satisfies the comparison.
    /// Uses span-based iteration and string comparison operations for zero heap allocation.
    /// </summary>
    /// <param name="filterValue">Filter definition; may contain <c>|</c> separators for OR matching.</param>
    /// <param name="value">Value being tested against the filter.</param>
    /// <param name="filterOperator">Comparison operator to apply.</param>
    /// <returns><c>true</c> if <paramref name="value"/> matches; otherwise <c>false</c>.</returns>
    private static bool MatchesString(string filterValue, string value, FilterOperator filterOperator)
    {
        // An empty filter never matches, not even for negated operators, so a rule with a blank
        // string selects nothing.
        if (string.IsNullOrEmpty(filterValue))
        {
            return false;
        }

        if (string.IsNullOrEmpty(value))
        {
            // Empty value only matches if we wanted "doesn't" comparison.
            return IsNegatedOperator(filterOperator);
        }

        // Trim the value once before the loop; avoids re-trimming on every iteration.
        ReadOnlySpan<char> valueSpan = value.AsSpan().Trim();

        // isNegatedOp is hoisted so it's computed once
        bool isNegatedOp = IsNegatedOperator(filterOperator);

        // Without a pipe, the whole trimmed filter is one pattern, and a negated operator simply
        // inverts the test.
        if (!filterValue.Contains('|'))
        {
            bool isMatchValue = FilterEvaluator2.MatchesSpan(filterValue.AsSpan().Trim(), valueSpan, filterOperator);
            if (!isNegatedOp)
            {
                // (positive operator, no pipes)
                return isMatchValue;
            }
            else
            {
                // (negative operator, no pipes)
                return !isMatchValue;
            }
        }

        // Fast path: iterate individual sub-patterns using span slicing, no allocation.
        foreach (Range slicedRange in filterValue.AsSpan().Split('|'))
        {
            // Each leaf is trimmed and empty leaves are skipped, so "alice | |bob" tests only
            // "alice" and "bob". Example: IsEqualTo "alice|bob" against " Bob " matches at the
            // second leaf and returns true. IsNotEqualTo on the same input returns false, because
            // a negated operator fails when any leaf matches.
            ReadOnlySpan<char> leaf = filterValue.AsSpan(slicedRange).Trim();
            if (leaf.Length == 0)
            {
                continue;
            }

            if (FilterEvaluator2.MatchesSpan(leaf, valueSpan, filterOperator))
            {
                return !isNegatedOp;
            }
        }

        // No leaf matched: the result is true only for negated operators. A filter made only of
        // pipes also ends here.
        return isNegatedOp;
    }

    /// <summary>
    /// Performs the raw positive test for each operator pair; the caller applies negation, so both
    /// members of a pair run the same check. Every test ignores case, and the wildcard pair uses
    /// Corvus.Globbing's Glob.Match.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool MatchesSpan(ReadOnlySpan<char> pattern, ReadOnlySpan<char> value, FilterOperator filterOperator)
    {
        switch(filterOperator)
        {
            case FilterOperator.IsEqualTo:
            case FilterOperator.IsNotEqualTo:
            {
                return value.Equals(pattern, StringComparison.OrdinalIgnoreCase);
            }

            case FilterOperator.Contains:
            case FilterOperator.DoesNotContain:
            {
                return value.Contains(pattern, StringComparison.OrdinalIgnoreCase);
            }

            case FilterOperator.BeginsWith:
            case FilterOperator.DoesNotBeginWith:
            {
                return value.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
            }

            case FilterOperator.EndsWith:
            case FilterOperator.DoesNotEndWith:
            {
                return value.EndsWith(pattern, StringComparison.OrdinalIgnoreCase);
            }

            case FilterOperator.MatchesWildcardPattern:
            case FilterOperator.DoesNotMatchWildcardPattern:
            {
                return Glob.Match(pattern, value, StringComparison.OrdinalIgnoreCase);
            }

            default:
            {
                // An operator outside these pairs throws.
                throw new InvalidEnumArgumentException();
            }
        }
    }

    /// <summary>
    /// Boolean rules support only IsEqualTo and IsNotEqualTo. A rule whose data type is not Boolean
    /// throws InvalidOperationException before its operator is examined.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, bool value, bool filterValue)
    {
        if (filterRule.FilterDataType != FilterDataType.Boolean)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        bool ret;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.IsEqualTo:
            {
                ret = value == filterValue;
                break;
            }

            case FilterOperator.IsNotEqualTo:
            {
                ret = value != filterValue;
                break;
            }

            default:
            {
                throw new InvalidEnumArgumentException();
            }
        }

        return ret;
    }

    /// <summary>
    /// Follows the same contract as the Boolean overload, but for ApplyScope rules.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, ApplyScope value, ApplyScope filterValue)
    {
        if (filterRule.FilterDataType != FilterDataType.ApplyScope)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        bool ret;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.IsEqualTo:
            {
                ret = value == filterValue;
                break;
            }

            case FilterOperator.IsNotEqualTo:
            {
                ret = value != filterValue;
                break;
            }

            default:
            {
                throw new InvalidEnumArgumentException();
            }
        }

        return ret;
    }

    /// <summary>
    /// String rules accept every operator MatchesSpan handles. The arguments are passed to
    /// MatchesString in swapped order, with the filter value first.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, string value, string filterValue)
    {
        if (filterRule.FilterDataType != FilterDataType.String)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        return FilterEvaluator2.MatchesString(filterValue, value, filterRule.FilterOperator);
    }

    /// <summary>
    /// AccountType rules allow only the two equality operators, and the data type must be
    /// AccountType.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, SecurityPrincipalDetails.PrincipalType value, SecurityPrincipalDetails.PrincipalType filterValue)
    {
        if (filterRule.FilterDataType != FilterDataType.AccountType)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        bool ret;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.IsEqualTo:
            {
                ret = value == filterValue;
                break;
            }

            case FilterOperator.IsNotEqualTo:
            {
                ret = value != filterValue;
                break;
            }

            default:
            {
                throw new InvalidEnumArgumentException();
            }
        }

        return ret;
    }

    /// <summary>
    /// Basic permission rules accept only Contains and DoesNotContain. Presence of the level is
    /// decided by PermissionMapper.IsBasicPermissionSet on the classified flags.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, PermissionMapper.PermissionFlags value, BasicPermissionType filterValue)
    {
        if (filterRule.FilterDataType != FilterDataType.PermissionsBasic)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        bool contains = PermissionMapper.IsBasicPermissionSet(value, filterValue);

        bool ret;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.Contains:
            {
                ret = contains;
                break;
            }

            case FilterOperator.DoesNotContain:
            {
                ret = !contains;
                break;
            }

            default:
            {
                throw new InvalidEnumArgumentException();
            }
        }

        return ret;
    }

    /// <summary>
    /// An advanced rule matches only when some allowed entry's rights equal the filter value
    /// exactly, not when they merely include it. An entry with read and write rights does not
    /// contain a filter of read alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool Compare(FilterRule filterRule, IEnumerable<PermissionEntry> value, FileSystemRights filterValue)
    {
        FileSystemRights usableFilterValue = filterValue;
        if (filterRule.FilterDataType != FilterDataType.PermissionsAdvanced)
        {
            throw new InvalidOperationException(ResourceStringLoader.GetString(401136883));
        }

        bool contains = value.Any(entry => entry.GetRights() == usableFilterValue);

        bool ret;

        switch (filterRule.FilterOperator)
        {
            case FilterOperator.Contains:
            {
                ret = contains;
                break;
            }

            case FilterOperator.DoesNotContain:
            {
                ret = !contains;
                break;
            }

            default:
            {
                throw new InvalidEnumArgumentException();
            }
        }

        return ret;
    }
}
