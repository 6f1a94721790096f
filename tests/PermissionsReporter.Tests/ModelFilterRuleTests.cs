/*
 * Tests FilterRule and FilterValue. The constructor keeps the operator and value it is given.
 * Setting FilterCriteria resets the data type, operator, value and match-field options to defaults
 * for that criteria, even when the same criteria is assigned again. Further tests cover
 * IsConfigured, IsNegating, which criteria need group members expanded or matched, filling a
 * missing match-fields option, and the equality and hashing of rules and values. NewRule builds a
 * string rule, so each test starts from a known state.
 */
using System.Security.AccessControl;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Filter value and operator rules of the model: what a rule gets when its criteria changes, when it
/// counts as configured or negating, and how values and rules compare.
/// </summary>
public class ModelFilterRuleTests
{
    /// <summary>
    /// A null value becomes "x", so a rule built here never starts with an empty value.
    /// </summary>
    private static FilterRule NewRule(FilterCriteria criteria, FilterOperator op = FilterOperator.IsEqualTo, object? value = null) =>
        new(FilterDataType.String, op, new FilterValue(value ?? "x"), criteria);

    [Fact]
    public void Constructor_KeepsTheGivenOperatorAndValueAndSetsAllMatchFields()
    {
        var rule = NewRule(FilterCriteria.AccountName, FilterOperator.BeginsWith, "adm");

        Assert.Equal(FilterCriteria.AccountName, rule.FilterCriteria);
        Assert.Equal(FilterOperator.BeginsWith, rule.FilterOperator);
        Assert.Equal("adm", rule.FilterValue.Value);
        // The constructor sets the options to All match fields although none were passed in.
        Assert.Equal(FilterPermsMatchFields.All, rule.FilterOptions.Value);
    }

    [Fact]
    public void CriteriaChange_ToBasicPermission_UsesContainsAndFullControl()
    {
        var rule = NewRule(FilterCriteria.AccountName);

        // The switch changes the data type, picks Contains with FullControl, and leaves the
        // options empty.
        rule.FilterCriteria = FilterCriteria.PermissionBasic;

        Assert.Equal(FilterDataType.PermissionsBasic, rule.FilterDataType);
        Assert.Equal(FilterOperator.Contains, rule.FilterOperator);
        Assert.Equal(BasicPermissionType.FullControl, rule.FilterValue.Value);
        Assert.True(rule.FilterOptions.IsEmpty);
    }

    [Fact]
    public void CriteriaChange_ToAdvancedPermission_UsesFileSystemRights()
    {
        var rule = NewRule(FilterCriteria.AccountName);

        rule.FilterCriteria = FilterCriteria.PermissionAdvanced;

        Assert.Equal(FilterDataType.PermissionsAdvanced, rule.FilterDataType);
        // Advanced permissions hold a FileSystemRights value rather than a BasicPermissionType.
        Assert.Equal(FileSystemRights.FullControl, rule.FilterValue.Value);
    }

    [Fact]
    public void CriteriaChange_ToMatchParent_IsBooleanWithAllMatchFields()
    {
        var rule = NewRule(FilterCriteria.AccountName);

        rule.FilterCriteria = FilterCriteria.PermissionsMatchParent;

        Assert.Equal(FilterDataType.Boolean, rule.FilterDataType);
        // The default value is the boxed bool true, and the options are set back to All.
        Assert.Equal(true, rule.FilterValue.Value);
        Assert.Equal(FilterPermsMatchFields.All, rule.FilterOptions.Value);
    }

    [Fact]
    public void CriteriaChange_ToAccountTypeAndScope_UseTheirDefaults()
    {
        var rule = NewRule(FilterCriteria.AccountName);

        rule.FilterCriteria = FilterCriteria.AccountType;
        Assert.Equal(FilterDataType.AccountType, rule.FilterDataType);
        Assert.Equal(SecurityPrincipalDetails.PrincipalType.User, rule.FilterValue.Value);

        // A second switch straight after the first still applies its own defaults, whatever the
        // previous criteria was.
        rule.FilterCriteria = FilterCriteria.ApplyScope;
        Assert.Equal(FilterDataType.ApplyScope, rule.FilterDataType);
        Assert.Equal(ApplyScope.ThisFolderOnly, rule.FilterValue.Value);
    }

    [Fact]
    public void CriteriaAssignedAgain_ResetsOperatorAndValue()
    {
        var rule = NewRule(FilterCriteria.DisplayName, FilterOperator.EndsWith, "smith");

        // Assigning the current criteria still resets the rule: EndsWith becomes IsEqualTo and
        // "smith" becomes an empty string.
        rule.FilterCriteria = FilterCriteria.DisplayName;

        Assert.Equal(FilterOperator.IsEqualTo, rule.FilterOperator);
        Assert.Equal(string.Empty, rule.FilterValue.Value);
    }

    [Fact]
    public void FolderPermissionsList_IsAStringRuleWithContains()
    {
        var rule = NewRule(FilterCriteria.AccountName);

        rule.FilterCriteria = FilterCriteria.FolderPermissionsList;

        Assert.Equal(FilterDataType.String, rule.FilterDataType);
        Assert.Equal(FilterOperator.Contains, rule.FilterOperator);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", false)]
    [InlineData("   ", false)]
    [InlineData("admin", true)]
    [InlineData(false, true)]
    public void IsConfigured_NeedsAValueAndTextThatIsNotBlank(object? value, bool expected)
    {
        var rule = NewRule(FilterCriteria.AccountName);
        // Replaces the constructor's "x". Null, empty and whitespace strings are not configured,
        // non-blank text is, and a non-string value such as false counts as configured.
        rule.FilterValue = new FilterValue { Value = value };

        Assert.Equal(expected, rule.IsConfigured());
    }

    [Theory]
    [InlineData(FilterOperator.IsEqualTo, false)]
    [InlineData(FilterOperator.Contains, false)]
    [InlineData(FilterOperator.MatchesWildcardPattern, false)]
    [InlineData(FilterOperator.IsNotEqualTo, true)]
    [InlineData(FilterOperator.DoesNotContain, true)]
    [InlineData(FilterOperator.DoesNotBeginWith, true)]
    [InlineData(FilterOperator.DoesNotEndWith, true)]
    [InlineData(FilterOperator.DoesNotMatchWildcardPattern, true)]
    public void IsNegating_OnlyForTheNegatedOperators(FilterOperator op, bool expected)
    {
        // Only the negated forms (IsNotEqualTo and the DoesNot operators) return true.
        Assert.Equal(expected, NewRule(FilterCriteria.AccountName, op).IsNegating());
    }

    [Fact]
    public void GroupEmpty_NeedsExpansionButNoMemberMatching()
    {
        var groupEmpty = NewRule(FilterCriteria.GroupEmpty);
        var nameInGroup = NewRule(FilterCriteria.AccountNameInGroup);
        var name = NewRule(FilterCriteria.AccountName);

        // GroupEmpty needs members expanded but not matched, AccountNameInGroup needs both, and a
        // plain AccountName needs no expansion.
        Assert.True(groupEmpty.RequiresGroupMemberExpansion());
        Assert.False(groupEmpty.RequiresGroupMemberMatching());
        Assert.True(nameInGroup.RequiresGroupMemberExpansion());
        Assert.True(nameInGroup.RequiresGroupMemberMatching());
        Assert.False(name.RequiresGroupMemberExpansion());
    }

    [Fact]
    public void EnsureMatchFieldsOption_FillsOnlyAMissingOption()
    {
        var rule = NewRule(FilterCriteria.AccountName);
        // An empty FilterValue counts as missing and is filled with All; an existing FieldSid
        // option is kept as it is.
        rule.FilterOptions = new FilterValue();
        rule.EnsureMatchFieldsOption();
        Assert.Equal(FilterPermsMatchFields.All, rule.FilterOptions.Value);

        rule.FilterOptions = new FilterValue(FilterPermsMatchFields.FieldSid);
        rule.EnsureMatchFieldsOption();
        Assert.Equal(FilterPermsMatchFields.FieldSid, rule.FilterOptions.Value);
    }

    [Fact]
    public void Rules_WithTheSameFieldsAreEqual_AndAnOperatorChangeMakesThemDiffer()
    {
        var first = NewRule(FilterCriteria.AccountName, FilterOperator.Contains, "adm");
        var second = NewRule(FilterCriteria.AccountName, FilterOperator.Contains, "adm");

        Assert.Equal(first, second);
        Assert.Equal(first.GetHashCode(), second.GetHashCode());

        // The operator takes part in equality, so changing it alone makes the rules differ.
        second.FilterOperator = FilterOperator.DoesNotContain;
        Assert.NotEqual(first, second);
    }

    [Fact]
    public void FilterValue_ComparesBoxedValuesByType()
    {
        Assert.Equal(new FilterValue(ApplyScope.FilesOnly), new FilterValue(ApplyScope.FilesOnly));
        // The same number in another enum type is another value.
        Assert.NotEqual(new FilterValue(ApplyScope.FilesOnly), new FilterValue((FilterPermsMatchFields)4));
        Assert.Equal(new FilterValue(), new FilterValue());
        // An empty value hashes to 0, in line with two empty values comparing equal.
        Assert.Equal(0, new FilterValue().GetHashCode());
    }

    [Fact]
    public void FilterValue_CopyAndText()
    {
        var original = new FilterValue("abc");
        // The copy constructor takes another FilterValue's value. ToString gives that value's
        // text, or an empty string when there is no value.
        var copy = new FilterValue(original);

        Assert.Equal("abc", copy.ToString());
        Assert.Equal(string.Empty, new FilterValue().ToString());
        Assert.True(new FilterValue().IsEmpty);
        Assert.False(copy.IsEmpty);
    }
}
