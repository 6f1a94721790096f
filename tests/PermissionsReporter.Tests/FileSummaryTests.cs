using System;
using System.Globalization;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// The file summary that the file grid's "copy summary" puts on the clipboard.
/// </summary>
public class FileSummaryTests
{
    [Fact]
    public void FileSummaryShowsTheModifiedDate()
    {
        var modified = new DateTime(2024, 3, 5, 14, 30, 0);
        var folder = new FolderNode(@"C:\data", new DateTime(2024, 1, 2), null);
        var file = new FileAccessNode(folder, "report.txt", modified);

        string summary = file.BuildDetailsText();

        Assert.Contains(modified.ToString("G", CultureInfo.CurrentCulture), summary);
    }
}
