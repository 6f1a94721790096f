/*
 * Covers the value rules of the project model's exclusion and folder types. These include
 * Exclusion equality, hashing, label and operator list; GroupExpandExclusion equality;
 * ProjectFolder's checked state; the default over-exposed SID toggles; the null-respecting
 * sequence comparison; and the SID constants of excluded principals. Each test builds its own
 * objects directly, so no state is shared between tests.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// A project's model rules: folder exclusions, group-expansion exclusions, project folders and the
/// SID patterns of the excluded built-in principals.
/// </summary>
public class ModelExclusionTests
{
    /// <summary>
    /// Builds a folder-name rule; across the tests only the operator, the name and the selection
    /// vary.
    /// </summary>
    private static Exclusion NameRule(Exclusion.ExclusionOperator op, string name, bool selected = false) =>
        new() { Type = Exclusion.ExclusionType.FolderName, ExclusionOp = op, PathOrName = name, Selected = selected };

    [Fact]
    public void Exclusion_IsEqualTo_IgnoresCaseAndSelection()
    {
        var first = NameRule(Exclusion.ExclusionOperator.Contains, "Temp");
        var second = NameRule(Exclusion.ExclusionOperator.Contains, "TEMP", selected: true);

        // IsEqualTo ignores the case of the name and the Selected flag, but Equals does not treat
        // these two rules as equal.
        Assert.True(first.IsEqualTo(second));
        Assert.NotEqual(first, second);
    }

    [Fact]
    public void Exclusion_Equals_NeedsTheSameOperatorAndType()
    {
        var contains = NameRule(Exclusion.ExclusionOperator.Contains, "temp");

        // The first rule differs only in its operator, the second only in its type; either
        // difference breaks equality.
        Assert.NotEqual(contains, NameRule(Exclusion.ExclusionOperator.BeginsWith, "temp"));
        Assert.NotEqual(contains, new Exclusion { Type = Exclusion.ExclusionType.FolderPath, ExclusionOp = Exclusion.ExclusionOperator.Contains, PathOrName = "temp" });
    }

    [Fact]
    public void Exclusion_EqualRulesInOtherCase_HashAlike()
    {
        // Names that differ only in case must give the same hash code, so rules that are equal by
        // name compare alike in hashed collections.
        Assert.Equal(NameRule(Exclusion.ExclusionOperator.EndsWith, "Backup").GetHashCode(),
            NameRule(Exclusion.ExclusionOperator.EndsWith, "bACKUP").GetHashCode());
    }

    [Fact]
    public void Exclusion_PathRule_IsLabelledByItsPath()
    {
        var rule = new Exclusion { Type = Exclusion.ExclusionType.FolderPath, PathOrName = @"C:\Data\Old" };

        // For a path rule the Label is the path itself, and ToString returns that Label.
        Assert.Equal(@"C:\Data\Old", rule.Label);
        Assert.Equal(rule.Label, rule.ToString());
    }

    [Fact]
    public void Exclusion_OffersEveryOperator()
    {
        // Eight operators are listed, and default(ExclusionReason) is NotExcluded, so an unset
        // reason reads as not excluded.
        Assert.Equal(8, Exclusion.ExclusionOperators.Count());
        Assert.Equal(Exclusion.ExclusionReason.NotExcluded, default(Exclusion.ExclusionReason));
    }

    [Fact]
    public void GroupExpandExclusion_ShowsTheAccountAndComparesAllFields()
    {
        var first = new GroupExpandExclusion(true, @"CORP\Domain Users", "S-1-5-21-1-2-3-513");
        var same = new GroupExpandExclusion(true, @"CORP\Domain Users", "S-1-5-21-1-2-3-513");

        Assert.Equal(@"CORP\Domain Users", first.ToString());
        Assert.Equal(first, same);

        // Changing only IsChecked breaks equality, so the checked flag is part of Equals along
        // with the account and SID.
        same.IsChecked = false;
        Assert.NotEqual(first, same);
    }

    [Fact]
    public void ProjectFolder_CheckedAndNotEmpty()
    {
        Assert.True(new ProjectFolder(@"D:\Share", true).IsCheckedAndNotEmpty);
        Assert.False(new ProjectFolder(@"D:\Share", false).IsCheckedAndNotEmpty);
        // The default constructor gives a folder that is neither checked nor filled in.
        Assert.False(new ProjectFolder().IsCheckedAndNotEmpty);
        Assert.Equal(@"D:\Share", new ProjectFolder(@"D:\Share", true).ToString());
    }

    [Fact]
    public void OverExposedDefaults_AreEightCheckedEntries_AndANewListEachTime()
    {
        var defaults = OverExposedSidToggle.CreateDefaults();

        Assert.Equal(8, defaults.Count);
        Assert.All(defaults, d => Assert.True(d.Checked));
        // NotSame shows that each call builds a new list, so editing one list cannot change
        // another; Equal shows the contents still match element by element.
        Assert.NotSame(defaults, OverExposedSidToggle.CreateDefaults());
        Assert.Equal(defaults, OverExposedSidToggle.CreateDefaults());
    }

    [Fact]
    public void SequencesCompare_NullRespecting()
    {
        // Two nulls are equal and a null against a sequence is not. Non-null sequences compare
        // element by element in order, across collection types.
        Assert.True(ExtensionMethods.NullRespectingSequenceEqual<int>(null, null));
        Assert.False(ExtensionMethods.NullRespectingSequenceEqual(null, new[] { 1 }));
        Assert.True(new[] { 1, 2 }.NullRespectingSequenceEqual(new List<int> { 1, 2 }));
        Assert.False(new[] { 1, 2 }.NullRespectingSequenceEqual(new[] { 2, 1 }));
    }

    [Fact]
    public void ExcludedPrincipalPatterns_CoverTheServiceAndAppPackageRanges()
    {
        Assert.Equal("S-1-5-18", WindowsIdentityManager.SidStrings.System);
        // WellKnownServicePrincipalRID ends with a "*" wildcard; with it trimmed, the
        // TrustedInstaller SID must start with that prefix. AppPackage ends in "-*" so that it
        // matches every SID under that prefix.
        Assert.StartsWith(WindowsIdentityManager.SidStrings.WellKnownServicePrincipalRID.TrimEnd('*'), WindowsIdentityManager.SidStrings.NTServiceTrustedInstaller);
        Assert.EndsWith("-*", WindowsIdentityManager.SidStrings.AppPackage);
    }
}
