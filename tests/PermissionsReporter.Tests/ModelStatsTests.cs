/*
 * Checks the statistics the model counts: per-owner totals built up from
 * `OwnerData.TrackFileType`, and the `FileStats` section with its percentages, reset and metric
 * list. Most tests share one fixture owner with three PDF files of 200 bytes in all and one DOCX
 * of 800 bytes, so every expected figure below can be traced from those four calls. One test
 * switches the process-wide `Project.Instance.TreeMapPreferSizeMetric` flag and puts it back to
 * false in a finally block, so later tests still see the file-count metric.
 */
using PermissionsReporter.Model;
using PermissionsReporter.Model.Stats;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Statistics counting in the model: file types per owner and the file statistics section.
/// </summary>
public class ModelStatsTests
{
    /// <summary>
    /// Four calls make two types: "pdf" three times (100 + 50 + 50 = 200 bytes) and "docx" once
    /// (800 bytes), giving four files and 1000 bytes for the owner.
    /// </summary>
    private static OwnerData OwnerWithFiles()
    {
        var owner = new OwnerData(@"CORP\alice");
        owner.TrackFileType("pdf", 100);
        owner.TrackFileType("PDF", 50);
        owner.TrackFileType("pdf", 50);
        owner.TrackFileType("docx", 800);
        return owner;
    }

    [Fact]
    public void TrackFileType_CountsExtensionsWithoutRegardToCase()
    {
        var owner = OwnerWithFiles();

        Assert.Equal(2, owner.FileTypeCount);
        // The lookup key "Pdf" matches neither tracked casing, so the type list must match
        // extensions without regard to case. `Ext` is expected as "PDF" even though the first call
        // tracked lower-case "pdf".
        var pdf = owner.FileTypeList["Pdf"];
        Assert.Equal("PDF", pdf.Ext);
        Assert.Equal(3, pdf.Count);
        Assert.Equal(200, pdf.Size);
    }

    [Fact]
    public void Owner_SumsCountAndSizeOverItsTypes()
    {
        var owner = OwnerWithFiles();

        // Count 4 = 3 PDF + 1 DOCX and Size 1000 = 200 + 800. The largest type size is DOCX's 800.
        Assert.Equal(4, owner.Count);
        Assert.Equal(1000, owner.Size);
        Assert.Equal(800, owner.LargestFileTypeSize);
        Assert.Equal(@"CORP\alice", owner.Name);
    }

    [Fact]
    public void DominantFileType_IsTheTypeWithMostFiles()
    {
        var owner = OwnerWithFiles();

        // The dominant type is chosen by file count, not bytes: PDF has 3 of 4 files (75.0%),
        // although DOCX holds 80% of the size.
        Assert.Equal("PDF", owner.DominantFileType);
        Assert.Equal(75.0, owner.DominantFileTypePercentage);
    }

    [Fact]
    public void EmptyOwner_HasNoDominantTypeAndNoDivisionByZero()
    {
        // An owner with no tracked files must give "None", 0% and 0 instead of dividing by a zero
        // count.
        var owner = new OwnerData("nobody");

        Assert.Equal("None", owner.DominantFileType);
        Assert.Equal(0, owner.DominantFileTypePercentage);
        Assert.Equal(0, owner.LargestFileTypeSize);
    }

    [Fact]
    public void FileType_SharesAreWholePercentsOfTheOwner()
    {
        var owner = OwnerWithFiles();

        // Shares are whole percents: PDF count 3/4 = 75, PDF size 200/1000 = 20, DOCX size
        // 800/1000 = 80.
        Assert.Equal(75, owner.FileTypeList["pdf"].CountPerc);
        Assert.Equal(20, owner.FileTypeList["pdf"].SizePerc);
        Assert.Equal(80, owner.FileTypeList["docx"].SizePerc);
    }

    [Fact]
    public void TreeMapBySize_UsesTheByteSizeOfOwnersAndFileTypes()
    {
        var owner = OwnerWithFiles();
        // With the size metric on, the tree map weight is bytes (owner 1000, DOCX 800). Once it is
        // reset to false, the weight is the file count (owner 4, DOCX 1).
        Project.Instance.TreeMapPreferSizeMetric = true;
        try
        {
            Assert.Equal(1000, owner.PreferredSpacialMetric);
            Assert.Equal(800, owner.FileTypeList["docx"].PreferredSpacialMetric);
        }
        finally
        {
            Project.Instance.TreeMapPreferSizeMetric = false;
        }

        Assert.Equal(4, owner.PreferredSpacialMetric);
        Assert.Equal(1, owner.FileTypeList["docx"].PreferredSpacialMetric);
    }

    [Fact]
    public void FileType_WithoutExtension_IsLabelledNoExt()
    {
        var owner = new OwnerData("bob");
        // An empty extension is still tracked as a type of its own, keyed by the empty string.
        owner.TrackFileType(string.Empty, 10);

        Assert.Equal("[NO EXT]", owner.FileTypeList[string.Empty].ExtLabel);
    }

    [Fact]
    public void FileStats_ReportedSizePercentage_GuardsAgainstNoScannedBytes()
    {
        // 100 of 400 scanned bytes gives 25.0. A zero scanned total gives 0 rather than a division
        // by zero.
        var stats = new FileStats { TotalScannedSize = 400, TotalReportedSize = 100 };
        Assert.Equal(25.0, stats.ReportedSizePercentage);

        stats.TotalScannedSize = 0;
        Assert.Equal(0, stats.ReportedSizePercentage);
    }

    [Fact]
    public void FileStats_Reset_ClearsSizesAndDistributionsButKeepsFileCounts()
    {
        // After `Reset`, `FileCount` must survive, while sizes, non-inherited counts and both
        // distribution dictionaries are cleared.
        var stats = new FileStats { FileCount = 12, TotalScannedSize = 400, NonInheritedFileCount = 3 };
        stats.FilesByExtension["pdf"] = 5;
        stats.FilesByYear[2020] = 7;

        stats.Reset();

        Assert.Equal(12, stats.FileCount);
        Assert.Equal(0, stats.TotalScannedSize);
        Assert.Equal(0, stats.NonInheritedFileCount);
        Assert.Empty(stats.FilesByExtension);
        Assert.Empty(stats.FilesByYear);
    }

    [Fact]
    public void FileStats_SimpleMetrics_StartWithTheFileCount()
    {
        // Six metrics are expected. The first two carry `FileCount` and `FilesReported`, formatted
        // with N0 in the current culture, so group separators depend on the test machine's
        // culture.
        var stats = new FileStats { FileCount = 12345, FilesReported = 6 };

        var metrics = stats.GetSimpleMetrics().ToList();

        Assert.Equal(6, metrics.Count);
        Assert.Equal(12345.ToString("N0"), metrics[0].Item2);
        Assert.Equal(6.ToString("N0"), metrics[1].Item2);
        Assert.True(stats.IncludeByDefault);
    }
}
