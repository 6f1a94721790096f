/*
 * Exercises enum description lookup. LocalizedDescriptionAttribute reads the static string
 * property that it names on a resource type. GetEnumDescription, in both its extension and
 * EnumHelper forms, returns that text, or the member name when the text is empty or the property
 * is missing. The private Sample enum covers each of these cases against SampleResources. Later
 * tests read other attributes through EnumHelper.GetAttribute and check the attribute layout of
 * the model's enums: which columns start unchecked, the sorted column order, and that
 * filter-preset categories form contiguous groups.
 */
using System.ComponentModel;
using System.Reflection;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Enum descriptions through LocalizedDescriptionAttribute and EnumHelper, and the attributes the
/// model's enums carry.
/// </summary>
public class ModelEnumDescriptionTests
{
    /// <summary>
    /// Holds the static properties that the Sample attributes name; Empty returns an empty string
    /// so that the name fallback can be tested.
    /// </summary>
    public static class SampleResources
    {
        public static string Greeting => "Hello from the resources";

        public static string Empty => string.Empty;
    }

    private enum Sample
    {
        [LocalizedDescription(nameof(SampleResources.Greeting), typeof(SampleResources))]
        Greeted,

        [LocalizedDescription(nameof(SampleResources.Empty), typeof(SampleResources))]
        Blank,

        /// <summary>
        /// SampleResources has no property by this name, so the lookup gives the resource name
        /// itself.
        /// </summary>
        [LocalizedDescription("NoSuchProperty", typeof(SampleResources))]
        Missing,

        /// <summary>
        /// Points at a real resource table, whose Yes value the test requires to be non-empty.
        /// </summary>
        [LocalizedDescription(nameof(CommonStrings.Yes), typeof(CommonStrings))]
        FromPlainTable,

        /// <summary>
        /// Has no attribute, so its description is the member name.
        /// </summary>
        Plain
    }

    [Fact]
    public void LocalizedDescription_ReadsTheStaticPropertyOfTheResourceClass()
    {
        var attribute = new LocalizedDescriptionAttribute(nameof(SampleResources.Greeting), typeof(SampleResources));

        Assert.Equal("Hello from the resources", attribute.Description);
    }

    [Fact]
    public void LocalizedDescription_IsADescriptionAttributeForReflectionReaders()
    {
        // FilterRulePresetItem reads the text as a plain DescriptionAttribute.
        var attribute = typeof(Sample).GetField(nameof(Sample.Greeted))!.GetCustomAttribute<DescriptionAttribute>();

        Assert.Equal("Hello from the resources", attribute!.Description);
    }

    [Fact]
    public void LocalizedDescription_UnknownProperty_GivesTheResourceName()
    {
        Assert.Equal("NoSuchProperty", Sample.Missing.GetEnumDescription());
    }

    [Fact]
    public void LocalizedDescription_PlainResourceTable_GivesItsValue()
    {
        Assert.Equal(CommonStrings.Yes, Sample.FromPlainTable.GetEnumDescription());
        Assert.False(string.IsNullOrEmpty(CommonStrings.Yes));
    }

    [Fact]
    public void EnumDescription_MemberWithoutDescription_IsItsName()
    {
        Assert.Equal("Plain", Sample.Plain.GetEnumDescription());
    }

    [Fact]
    public void EnumDescription_EmptyText_FallsBackToTheName()
    {
        // Empty text from the attribute counts as no description, so the member name is returned
        // instead of a blank.
        Assert.Equal("Blank", Sample.Blank.GetEnumDescription());
    }

    [Fact]
    public void EnumDescription_HiddenResourceTable_FallsBackToTheName()
    {
        // EnumStrings reads an empty table, so the member name is shown rather than a blank.
        Assert.Equal(nameof(ApplyScope.ThisFolderOnly), ApplyScope.ThisFolderOnly.GetEnumDescription());
        // The static EnumHelper form must agree with the extension form.
        Assert.Equal(nameof(FilterOperator.Contains), EnumHelper.GetEnumDescription(FilterOperator.Contains));
    }

    [Fact]
    public void EnumDescription_PlainDescriptionAttribute_IsUsed()
    {
        Assert.Equal("Full control", BasicPermissionType.FullControl.GetEnumDescription());
        Assert.Equal("Read and execute", EnumHelper.GetEnumDescription(BasicPermissionType.ReadAndExecute, false));
    }

    [Fact]
    public void EnumDescription_UndeclaredFlagsValue_ListsItsSingleFlags()
    {
        var value = FilterPermsMatchFields.FieldScope | FilterPermsMatchFields.FieldRights;

        // A flags combination with no declared member is described by joining the single flag
        // names with " / ". Passing false gives the plain ToString form instead, which joins the
        // names with a comma.
        Assert.Equal("FieldScope / FieldRights", value.GetEnumDescription());
        Assert.Equal(value.ToString(), value.GetEnumDescription(false));
    }

    [Fact]
    public void EnumDescription_DeclaredCombinedFlagsMember_UsesItsOwnDescription()
    {
        Assert.Equal(nameof(FilterPermsMatchFields.All), FilterPermsMatchFields.All.GetEnumDescription());
        // ThisFolderOnly | SubFoldersOnly equals the declared ThisFolderAndSubFolders member, so
        // that member's name comes back rather than the joined flags.
        Assert.Equal(nameof(ApplyScope.ThisFolderAndSubFolders), (ApplyScope.ThisFolderOnly | ApplyScope.SubFoldersOnly).GetEnumDescription());
    }

    [Fact]
    public void EnumDescription_NullValue_IsNull()
    {
        // EnumDescriptionConverter passes a non-enum value on as null.
        Assert.Null(EnumHelper.GetEnumDescription(null!));
    }

    [Fact]
    public void GetAttribute_ReadsTheAttributeOfTheMember()
    {
        // The Path column's ExportColWidthAttribute carries a width of 250.
        Assert.Equal(250, EnumHelper.GetAttribute<ExportColWidthAttribute>(FolderPermissionsColumnEnum.Path)!.ColWidth);
        Assert.Equal(FilterRuleCategory.Inheritance,
            FilterRulePreset.FoldersNotInheritingPermissions.GetAttribute<FilterRuleCategoryAttribute>()!.Category);
    }

    [Fact]
    public void GetAttribute_MissingAttributeOrUndeclaredValue_IsNull()
    {
        Assert.Null(EnumHelper.GetAttribute<DefaultUncheckedAttribute>(FolderPermissionsColumnEnum.Path));
        // The column has no DefaultUnchecked attribute, and 999 matches no declared member; both
        // cases give null rather than throwing.
        Assert.Null(EnumHelper.GetAttribute<ExportColWidthAttribute>((FolderPermissionsColumnEnum)999));
    }

    [Fact]
    public void Columns_DefaultUncheckedMarksOnlyTheTrailingColumns()
    {
        // Enum.GetValues returns the values sorted by their numbers, so the expected array also
        // fixes the order of the three columns.
        var unchecked_ = Enum.GetValues<SharePermissionsColumnEnum>()
            .Where(c => EnumHelper.GetAttribute<DefaultUncheckedAttribute>(c) != null)
            .ToArray();

        Assert.Equal(new[] { SharePermissionsColumnEnum.Sid, SharePermissionsColumnEnum.AccountType, SharePermissionsColumnEnum.Inheritance }, unchecked_);
    }

    [Fact]
    public void Columns_FollowTheOrderAttributeNotTheDeclaration()
    {
        var ordered = EnumExtensions.OrderEnum<FolderPermissionsColumnEnum>();

        // OrderEnum sorts by the order attribute. Indexes 3 and 10 and the last position (^1) pin
        // placements that differ from the declaration order.
        Assert.Equal(FolderPermissionsColumnEnum.DisplayName, ordered[3]);
        Assert.Equal(FolderPermissionsColumnEnum.Depth, ordered[10]);
        Assert.Equal(FolderPermissionsColumnEnum.FolderExplicitPermissions, ordered[^1]);
    }

    [Fact]
    public void Presets_EachHasACategoryAndCategoriesStayContiguous()
    {
        var categories = Enum.GetValues<FilterRulePreset>()
            .Select(p => p.GetAttribute<FilterRuleCategoryAttribute>())
            .ToList();

        // Every preset must carry a category attribute, otherwise the run check below would
        // dereference null.
        Assert.All(categories, c => Assert.NotNull(c));
        // Keeps the first entry of each run of equal categories. For A, A, B, A the runs are A, B,
        // A; the repeated A fails the distinct-count check, while contiguous groups give runs with
        // no repeats.
        var runs = categories.Select(c => c!.Category)
            .Where((c, i) => i == 0 || c != categories[i - 1]!.Category)
            .ToList();
        Assert.Equal(runs.Distinct().Count(), runs.Count);
    }
}
