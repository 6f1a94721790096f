/*
 * Builds permission entries in memory from principals, wraps filter rules into nested AND/OR
 * groups, and checks the verdicts of FilterEvaluator2.MatchesGroup, the preset catalog, the shared
 * FilterRuleManager and FilterRuleFileService round trips. The helpers compose: Principal feeds
 * Entry, Rule feeds Group, and Matches evaluates one entry against one root group. The manager
 * tests use the process-wide instance from GetInstance and replace its rule group before reading
 * it, so they leave state behind for later tests.
 */
using System.IO;
using System.Security.AccessControl;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 10-13: filter rule groups (post-scan and scan filter), presets, the account filters the
/// trustee search adds, and saving/loading rule files. Entries carry no SID, so the presets that
/// match well-known SIDs (Everyone, administrators, guests, anonymous) are not run here.
/// </summary>
public class FiltersTests
{
    /// <summary>
    /// Display name is set equal to the account name, so rules on either field see the same text.
    /// The members passed here become the group's members, and an empty list gives a group with no
    /// members.
    /// </summary>
    private static SecurityPrincipalDetails Principal(string name, SecurityPrincipalDetails.PrincipalType type, params SecurityPrincipalDetails[] members)
    {
        var principal = new SecurityPrincipalDetails(new SecurityPrincipalInfo { AccountName = name }, string.Empty)
        {
            Type = type,
            DisplayName = name
        };
        // This call also runs with zero members, which is how the empty groups used by the
        // GroupEmpty and negated member rules are made.
        principal.AddGroupMembers(members);
        return principal;
    }

    /// <summary>
    /// The defaults describe an explicit Allow entry with ReadAndExecute on the folder, subfolders
    /// and files, so each test overrides only the field it varies. A null allow value models an
    /// entry with no access type.
    /// </summary>
    private static PermissionsNode Entry(SecurityPrincipalDetails principal, bool? allow = true, bool inherited = false,
        FileSystemRights rights = FileSystemRights.ReadAndExecute, ApplyScope scope = ApplyScope.ThisFolderSubFoldersAndFiles)
    {
        // A null parent folder is used, so entries are evaluated on their own, with no folder
        // around them.
        var node = new PermissionsNode(null, principal) { Allow = allow, IsInherited = inherited };
        node.SetRights(rights);
        node.SetApplyScope(scope);
        return node;
    }

    /// <summary>
    /// The FilterValue holds a string, bool or enum as given; the data type must fit the criteria,
    /// or evaluation fails as RuleWhoseDataTypeDoesNotFitItsCriteria_Throws shows.
    /// </summary>
    private static FilterRule Rule(FilterDataType type, FilterOperator op, object? value, FilterCriteria criteria) =>
        new(type, op, new FilterValue(value!), criteria);

    private static FilterRuleGroup Group(FilterLogicalOperator op, params FilterRule[] rules)
    {
        var group = new FilterRuleGroup { FilterLogicalOperator = op };
        foreach (var rule in rules)
        {
            group.AddRule(rule);
        }

        return group;
    }

    private static bool Matches(AccessEntry entry, FilterRuleGroup group) => FilterEvaluator2.MatchesGroup(entry, group, null);

    [Fact]
    public void PostScanFilter_AndOrGroups_SelectTheMatchingEntries()
    {
        // Not inherited AND (name begins with "adm" OR a Deny entry).
        var root = Group(FilterLogicalOperator.And,
            Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, false, FilterCriteria.IsInherited));
        // The OR group is nested under the AND root, so a match needs both the root's own rule and
        // a true verdict from the child group.
        root.AddChildGroup(Group(FilterLogicalOperator.Or,
            Rule(FilterDataType.String, FilterOperator.BeginsWith, "adm", FilterCriteria.AccountName),
            Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, true, FilterCriteria.PermissionsDenyAccess)));

        var user = Principal("alice", SecurityPrincipalDetails.PrincipalType.User);
        var admin = Principal("Administrators", SecurityPrincipalDetails.PrincipalType.Group);

        // In this case "Administrators" is explicit and starts with "adm" when case is ignored, so
        // both branches hold. The deny entry for alice passes through the deny rule. The plain
        // allow entry for alice fails the OR branch, and the inherited admin entry fails the root
        // rule.
        Assert.True(Matches(Entry(admin), root));
        Assert.True(Matches(Entry(user, allow: false), root));
        Assert.False(Matches(Entry(user), root));
        Assert.False(Matches(Entry(admin, inherited: true), root));
    }

    [Fact]
    public void StringRules_PipeAlternativesWildcardsAndNegation()
    {
        var entry = Entry(Principal("Domain Admins", SecurityPrincipalDetails.PrincipalType.Group));

        // The pipe separates alternatives, and each alternative is trimmed and compared ignoring
        // case, so " domain admins " equals "Domain Admins".
        Assert.True(Matches(entry, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsEqualTo, "users| domain admins ", FilterCriteria.AccountName))));
        // Here * spans any run and ? exactly one character: dom|ain |adm|i|ns.
        Assert.True(Matches(entry, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, "dom*adm?ns", FilterCriteria.AccountName))));
        // A negated rule with alternatives fails when any alternative occurs; "admins" occurs in
        // "Domain Admins", so the entry is rejected.
        Assert.False(Matches(entry, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.DoesNotContain, "users|admins", FilterCriteria.AccountName))));
        Assert.True(Matches(entry, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.DoesNotEndWith, "users", FilterCriteria.DisplayName))));
    }

    [Fact]
    public void EmptyValues_OnlyNegatedOperatorsMatchAnEmptyFieldAndAnEmptyFilterMatchesNothing()
    {
        var noName = Entry(Principal(string.Empty, SecurityPrincipalDetails.PrincipalType.User));
        var named = Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User));

        // With an empty account name, the negated rule matches while the positive rule does not.
        // An empty filter value matches nothing, even under IsNotEqualTo.
        Assert.True(Matches(noName, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsNotEqualTo, "alice", FilterCriteria.AccountName))));
        Assert.False(Matches(noName, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsEqualTo, "alice", FilterCriteria.AccountName))));
        Assert.False(Matches(named, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsNotEqualTo, string.Empty, FilterCriteria.AccountName))));
    }

    [Fact]
    public void UnsetRulesAreSkipped_AndEmptyGroupsGiveTrueForAndFalseForOr()
    {
        var entry = Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User));
        var unset = Rule(FilterDataType.String, FilterOperator.IsEqualTo, "bob", FilterCriteria.AccountName);
        // Replacing the value with an empty FilterValue leaves the rule unset, and the evaluator
        // skips it, so both groups behave as if they had no rules.
        unset.FilterValue = new FilterValue();

        // An AND of nothing is true and an OR of nothing is false, both with the one unset rule
        // and with no rules.
        Assert.True(Matches(entry, Group(FilterLogicalOperator.And, unset)));
        Assert.False(Matches(entry, Group(FilterLogicalOperator.Or, unset)));
        Assert.True(Matches(entry, Group(FilterLogicalOperator.And)));
        Assert.False(Matches(entry, Group(FilterLogicalOperator.Or)));
    }

    [Fact]
    public void AllowAndDeny_AnEntryWithNoAccessTypeIsNeither()
    {
        // A null access type is neither allow nor deny; it is not read as false and therefore as
        // deny.
        var unknown = Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User), allow: null);

        Assert.False(Matches(unknown, Group(FilterLogicalOperator.And, Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, true, FilterCriteria.PermissionsAllowAccess))));
        Assert.False(Matches(unknown, Group(FilterLogicalOperator.And, Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, true, FilterCriteria.PermissionsDenyAccess))));
    }

    [Fact]
    public void RuleWhoseDataTypeDoesNotFitItsCriteria_Throws()
    {
        var entry = Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User));
        // Building the mismatched rule succeeds; the exception comes only when the evaluator reads
        // it, inside Assert.Throws.
        var group = Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsEqualTo, true, FilterCriteria.PermissionsAllowAccess));

        Assert.Throws<InvalidOperationException>(() => Matches(entry, group));
    }

    [Fact]
    public void GroupMemberRules_AnyMemberMatchesAPositiveRuleAndEveryMemberMustPassANegatedOne()
    {
        var alice = Principal("alice", SecurityPrincipalDetails.PrincipalType.User);
        var bob = Principal("bob", SecurityPrincipalDetails.PrincipalType.UserDisabled);
        var team = Entry(Principal("Team", SecurityPrincipalDetails.PrincipalType.Group, alice, bob));
        var emptyGroup = Entry(Principal("Nobody", SecurityPrincipalDetails.PrincipalType.Group));

        // For member rules, a positive rule holds if any member matches, as bob does. A negated
        // rule needs every member to pass, and bob fails it. A group with no members passes the
        // negated rule, because no member fails it.
        Assert.True(Matches(team, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsEqualTo, "bob", FilterCriteria.AccountNameInGroup))));
        Assert.False(Matches(team, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsNotEqualTo, "bob", FilterCriteria.AccountNameInGroup))));
        // Bob is UserDisabled, so a member with enabled equal to false exists.
        Assert.True(Matches(team, Group(FilterLogicalOperator.And, Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, false, FilterCriteria.AccountEnabledInGroup))));
        Assert.True(Matches(emptyGroup, Group(FilterLogicalOperator.And, Rule(FilterDataType.String, FilterOperator.IsNotEqualTo, "bob", FilterCriteria.AccountNameInGroup))));
        Assert.True(Matches(emptyGroup, Group(FilterLogicalOperator.And, Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, true, FilterCriteria.GroupEmpty))));
    }

    [Fact]
    public void BasicPermissionRules_TheLevelOrAnyLevelAboveItMatches()
    {
        var group = new FilterRuleGroup();
        // The helper appends the rules for the Read level to an empty group. FullControl and
        // Modify include Read and match, and the extra Synchronize bit does not stop the match.
        // Write alone lacks the read bits and does not match.
        PermissionFilterRules.AddBasicPermissionRules(group, BasicPermissionType.Read);
        var alice = Principal("alice", SecurityPrincipalDetails.PrincipalType.User);

        Assert.True(Matches(Entry(alice, rights: FileSystemRights.FullControl), group));
        Assert.True(Matches(Entry(alice, rights: FileSystemRights.Modify | FileSystemRights.Synchronize), group));
        Assert.True(Matches(Entry(alice, rights: FileSystemRights.Read), group));
        Assert.False(Matches(Entry(alice, rights: FileSystemRights.Write), group));
    }

    [Fact]
    public void Preset_ExplicitlyReferencingUsers_MatchesNonInheritedEntriesOfEnabledAndDisabledUsers()
    {
        // This preset accepts explicit entries of users, enabled or disabled. It rejects inherited
        // entries and groups.
        FilterRuleGroup preset = FilterPresetCatalog.CreateGroup(FilterRulePreset.PermissionsExplicitlyReferencingUsers);

        Assert.True(Matches(Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User)), preset));
        Assert.True(Matches(Entry(Principal("bob", SecurityPrincipalDetails.PrincipalType.UserDisabled)), preset));
        Assert.False(Matches(Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User), inherited: true), preset));
        Assert.False(Matches(Entry(Principal("Team", SecurityPrincipalDetails.PrincipalType.Group)), preset));
    }

    [Fact]
    public void Presets_ComputerAccountsAndDisabledAccounts()
    {
        FilterRuleGroup computers = FilterPresetCatalog.CreateGroup(FilterRulePreset.PermissionsReferencingComputerAccounts);
        FilterRuleGroup disabled = FilterPresetCatalog.CreateGroup(FilterRulePreset.PermissionsDisabledAccounts);
        var disabledMember = Principal("old", SecurityPrincipalDetails.PrincipalType.UserDisabled);

        // A disabled computer account still counts as a computer account.
        Assert.True(Matches(Entry(Principal("PC01$", SecurityPrincipalDetails.PrincipalType.ComputerDisabled)), computers));
        Assert.False(Matches(Entry(Principal("Team", SecurityPrincipalDetails.PrincipalType.Group)), computers));
        Assert.True(Matches(Entry(disabledMember), disabled));
        // The disabled-accounts preset also looks inside groups: a group with one disabled member
        // matches.
        Assert.True(Matches(Entry(Principal("Team", SecurityPrincipalDetails.PrincipalType.Group, disabledMember)), disabled));
        Assert.False(Matches(Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User)), disabled));
    }

    [Fact]
    public void AccountPresets_LeaveAccountPlaceholdersForTheUserToFill()
    {
        FilterRuleGroup preset = FilterPresetCatalog.CreateGroup(FilterRulePreset.PermissionsAllowingAccountWrite);

        // Account presets keep rules for the user to fill in. In that state, even a FullControl
        // entry does not match.
        Assert.True(preset.HasUnconfiguredRules());
        Assert.False(Matches(Entry(Principal("alice", SecurityPrincipalDetails.PrincipalType.User), rights: FileSystemRights.FullControl), preset));
    }

    [Fact]
    public void UndefinedPreset_Throws()
    {
        // A value outside the defined presets is rejected with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => FilterPresetCatalog.CreateGroup((FilterRulePreset)999));
    }

    [Fact]
    public void TrusteeSearchFilter_MatchesTheAccountItselfOrAGroupThatHasItAsMember()
    {
        // The manager is a shared instance, so its rule group is cleared before the import to drop
        // rules left by earlier tests.
        var manager = FilterRuleManager.GetInstance();
        manager.ResetRuleGroup();
        // A bare account name becomes a filter that matches that account, or a group whose members
        // include it.
        FilterRuleManager.ImportRuleString("alice");
        FilterRuleGroup rules = manager.GetFilterRuleGroup();
        var alice = Principal("alice", SecurityPrincipalDetails.PrincipalType.User);

        Assert.True(Matches(Entry(alice), rules));
        Assert.True(Matches(Entry(Principal("Team", SecurityPrincipalDetails.PrincipalType.Group, alice)), rules));
        Assert.False(Matches(Entry(Principal("bob", SecurityPrincipalDetails.PrincipalType.User)), rules));
    }

    [Fact]
    public void ResetAndCopy_PutsTheRulesIntoTheFirstGroupAndDropsEmptyChildGroups()
    {
        var manager = FilterRuleManager.GetInstance();
        var source = Group(FilterLogicalOperator.Or,
            Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, false, FilterCriteria.IsInherited));
        source.AddChildGroup(new FilterRuleGroup());
        source.AddChildGroup(Group(FilterLogicalOperator.And,
            Rule(FilterDataType.String, FilterOperator.Contains, "adm", FilterCriteria.AccountName)));

        // After the copy, the manager's root holds a single child group with the source's operator
        // and new copies of its rules. The empty child group is dropped, and the non-empty one is
        // copied with its parent link pointing at the new group.
        manager.ResetAndCopy(source);

        FilterRuleGroup first = Assert.Single(manager.GetFilterRuleGroup().ChildGroups);
        Assert.Equal(FilterLogicalOperator.Or, first.FilterLogicalOperator);
        FilterRule copied = Assert.Single(first.ChildRules);
        Assert.Same(first, copied.ParentGroup);
        Assert.NotSame(source.ChildRules[0], copied);
        FilterRuleGroup child = Assert.Single(first.ChildGroups);
        Assert.Same(first, child.ParentGroup);
        Assert.Equal("adm", child.ChildRules[0].FilterValue.Value);
    }

    [Fact]
    public void Reset_TheNewGroupCanAddASiblingAndBeRemoved()
    {
        var root = Group(FilterLogicalOperator.And);
        // Reset leaves the root with one child group. AddSiblingGroup adds a second group beside
        // it under the same root, and RemoveGroup takes the first one out again.
        root.Reset();

        root.ChildGroups[0].AddSiblingGroup();
        Assert.Equal(2, root.ChildGroups.Count);

        root.ChildGroups[0].RemoveGroup();
        Assert.Single(root.ChildGroups);
    }

    [Fact]
    public void FilterFile_SavedAndLoadedBack_GivesTheSameRulesWithTheirParents()
    {
        var root = Group(FilterLogicalOperator.And,
            Rule(FilterDataType.Boolean, FilterOperator.IsEqualTo, true, FilterCriteria.PermissionsAllowAccess),
            Rule(FilterDataType.AccountType, FilterOperator.IsNotEqualTo, SecurityPrincipalDetails.PrincipalType.Group, FilterCriteria.AccountType));
        root.AddChildGroup(Group(FilterLogicalOperator.Or,
            Rule(FilterDataType.PermissionsBasic, FilterOperator.Contains, BasicPermissionType.Modify, FilterCriteria.PermissionBasic),
            Rule(FilterDataType.String, FilterOperator.EndsWith, "admins", FilterCriteria.AccountName)));
        // A unique name in the temp folder keeps runs from sharing a file, and the finally block
        // removes it even when an assertion fails.
        string path = Path.Combine(Path.GetTempPath(), $"filters-{Guid.NewGuid():N}.xml");
        try
        {
            FilterRuleFileService.Save(path, root);
            FilterRuleGroup? loaded = FilterRuleFileService.Load(path);

            Assert.NotNull(loaded);
            // Load returns a new object, so this assertion holds only if group equality compares
            // rules and child groups by content.
            Assert.Equal(root, loaded);
            Assert.Same(loaded, loaded.ChildRules[0].ParentGroup);
            Assert.Same(loaded, loaded.ChildGroups[0].ParentGroup);
            // The basic-permission rule was created without options, yet it comes back from the
            // file with FilterPermsMatchFields.All.
            Assert.Equal(FilterPermsMatchFields.All, loaded.ChildGroups[0].ChildRules[0].FilterOptions.Value);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void FilterFile_OldAccountTypeValuesAreMappedAndAMissingFileGivesNull()
    {
        // Account-type values are saved here as SecurityPrincipalInfo.SidType. On load,
        // WellKnownGroup maps to the PrincipalType of the same name, and Computer maps to Unknown.
        var root = Group(FilterLogicalOperator.And,
            Rule(FilterDataType.AccountType, FilterOperator.IsEqualTo, SecurityPrincipalInfo.SidType.WellKnownGroup, FilterCriteria.AccountType));
        root.AddChildGroup(Group(FilterLogicalOperator.And,
            Rule(FilterDataType.AccountType, FilterOperator.IsEqualTo, SecurityPrincipalInfo.SidType.Computer, FilterCriteria.AccountTypeInGroup)));
        string path = Path.Combine(Path.GetTempPath(), $"filters-{Guid.NewGuid():N}.xml");
        try
        {
            FilterRuleFileService.Save(path, root);
            FilterRuleGroup? loaded = FilterRuleFileService.Load(path);

            Assert.Equal(SecurityPrincipalDetails.PrincipalType.WellKnownGroup, loaded!.ChildRules[0].FilterValue.Value);
            Assert.Equal(SecurityPrincipalDetails.PrincipalType.Unknown, loaded.ChildGroups[0].ChildRules[0].FilterValue.Value);
        }
        finally
        {
            File.Delete(path);
        }

        // Once the file is deleted, Load returns null and LoadFromFile returns false; neither
        // throws.
        Assert.Null(FilterRuleFileService.Load(path));
        Assert.False(FilterRuleManager.GetInstance().LoadFromFile(path, true));
    }
}
