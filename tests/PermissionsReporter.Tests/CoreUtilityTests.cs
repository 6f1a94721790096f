/*
 * Exercises standalone formatting, parsing and mapping helpers of the core library with fixed
 * inputs. Each test calls one static or extension method directly, so no test depends on another
 * or on shared state.
 */
using System.Security.AccessControl;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Localization;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Utility;
using Xunit;

namespace PermissionsReporter.Tests;

public class CoreUtilityTests
{
    [Fact]
    public void ByteSize_ZeroOrNegative_IsNotAvailable()
    {
        // Zero and negative sizes both fall back to the same "N/A" text, so there is never a "0
        // bytes" result.
        Assert.Equal("N/A", ByteSizeFormatter.FormatByteSize(0));
        Assert.Equal("N/A", ByteSizeFormatter.FormatByteSize(-5));
    }

    [Fact]
    public void ByteSize_BelowOneKilobyte_IsWholeBytes()
    {
        Assert.Equal("512 bytes", ByteSizeFormatter.FormatByteSize(512));
    }

    [Fact]
    public void ByteSize_SmallWholePart_HasTwoTruncatedDigitsWithLeadingZero()
    {
        // 1075 bytes = 1 KB + 51 bytes; 51 * 100 / 1024 = 4 (truncated), padded to "04".
        Assert.Equal("1.04 KB", ByteSizeFormatter.FormatByteSize(1075));
    }

    [Fact]
    public void ByteSize_WholePartOfHundredOrMore_HasNoFraction()
    {
        // 150 MB plus 600 KB is 157,900,800 bytes; the fraction would be 614,400 * 100 / 1,048,576
        // = 58, but because the whole part is 150 (at least 100) it is dropped rather than shown
        // as "150.58".
        Assert.Equal("150 MB", ByteSizeFormatter.FormatByteSize(150L * 1024 * 1024 + 600 * 1024));
    }

    [Fact]
    public void Sentencify_KeepsRunsOfCapitalsTogether()
    {
        // A run of capitals stays one word until the last capital before a lowercase letter, which
        // starts the next word, giving "HTML" and "Parser".
        Assert.Equal("HTML Parser", "HTMLParser".Sentencify());
        Assert.Equal("Full Control", StringHelper.Sentencify("FullControl"));
    }

    [Fact]
    public void Sentencify_BlankText_IsEmpty()
    {
        // Whitespace-only input comes back as an empty string, not as a trimmed space.
        Assert.Equal(string.Empty, "   ".Sentencify());
    }

    [Fact]
    public void SpanSplit_KeepsEmptyMiddleSliceAndDropsTrailingOne()
    {
        var slices = new List<string>();
        // With "a,,b," the two adjacent commas produce an empty slice, while the separator at the
        // very end produces no trailing empty slice.
        foreach (var slice in new SpanSplitEnumerator<char>("a,,b,".AsSpan(), ','))
        {
            slices.Add(slice.ToString());
        }

        Assert.Equal(["a", "", "b"], slices);
    }

    [Fact]
    public void PathHelper_UncPath_GivesServerName()
    {
        Assert.Equal("fileserver", PathHelper.GetComputerFromPath(@"\\fileserver\share\folder"));
    }

    [Fact]
    public void PathHelper_EmptyPath_Throws()
    {
        // An empty path is rejected with an exception instead of yielding an empty or null
        // computer name.
        Assert.Throws<ArgumentException>(() => PathHelper.GetComputerFromPath(string.Empty));
    }

    [Fact]
    public void GenericRead_MapsToFileReadRights()
    {
        // The generic bit is cast through FileSystemRights because that enum has no generic
        // members of its own.
        var mapped = FileSystemRightsHelper.MapGenericRightsToFileSystemRights(
            (FileSystemRights)FileSystemRightsHelper.GenericRights.GENERIC_READ | FileSystemRights.Delete);

        // Specific rights in the input (Delete) are not copied; only the expansion is returned.
        Assert.Equal((FileSystemRights)FileSystemRightsHelper.GenericRightsMapping.FILE_GENERIC_READ, mapped);
    }

    [Fact]
    public void GenericAll_MapsToFullControl()
    {
        var mapped = FileSystemRightsHelper.MapGenericRightsToFileSystemRights(
            (FileSystemRights)FileSystemRightsHelper.GenericRights.GENERIC_ALL);

        // GENERIC_ALL expands to exactly FullControl, with no extra bits.
        Assert.Equal(FileSystemRights.FullControl, mapped);
    }

    /// <summary>
    /// The declaration order and the underlying values both differ from the Order values, so a
    /// correct result proves that sorting reads the attribute.
    /// </summary>
    private enum Sample
    {
        [Order(3)] Last,
        [Order(1)] First,
        [Order(2)] Middle
    }

    [Fact]
    public void OrderEnum_SortsByOrderAttribute()
    {
        Assert.Equal([Sample.First, Sample.Middle, Sample.Last], EnumExtensions.OrderEnum<Sample>());
    }

    [Fact]
    public void LanguageCode_MapsToCulture_AndUnknownCodeToNull()
    {
        Assert.Equal("de-DE", LanguageProvider.GetCultureString(1031));
        // A code with no known culture returns null rather than throwing.
        Assert.Null(LanguageProvider.GetCultureString(9999));
    }

    [Fact]
    public void LogOccurrence_EqualOnlyWhenPathAndTimeMatch()
    {
        var time = new DateTime(2024, 5, 1, 12, 0, 0);

        Assert.Equal(new LogOccurrence(@"C:\Data", time), new LogOccurrence(@"C:\Data", time));
        // Paths that differ only in letter case count as different occurrences, so the path
        // comparison is case-sensitive.
        Assert.NotEqual(new LogOccurrence(@"C:\Data", time), new LogOccurrence(@"C:\DATA", time));
    }
}
