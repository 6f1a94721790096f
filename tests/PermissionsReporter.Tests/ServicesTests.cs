using System.Globalization;
using System.IO;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Job 28 (scan error log): the shared Logger that the log view model, the exports and the
/// command-line run read. Logger is one instance for the process, so these tests run one at a time.
/// </summary>
[Collection("Logger")]
public class ServicesLogTests
{
    [Fact]
    public void RepeatedMessage_IsMergedIntoOneEntryWithItsOccurrences()
    {
        Logger.Instance.Clear();
        Logger.Instance.AddError("Access denied", @"C:\A");
        Logger.Instance.AddError("Access denied", @"C:\B");
        Logger.Instance.AddWarning("Access denied", @"C:\C");

        var entries = Logger.Instance.LogEntries;

        Assert.Equal(2, entries.Count);
        var error = entries[0];
        Assert.Equal(2, error.Occurrences);
        Assert.Equal(@"C:\A", error.RelatedPath);
        Assert.Equal(@"C:\B", error.LastRelatedPath);
        Assert.Equal(new[] { @"C:\A", @"C:\B" }, Logger.Instance.GetOccurrences(error).Select(o => o.Path));
        Assert.Equal(new[] { @"C:\A", @"C:\B" }, Logger.Instance.GetAllRelatedPaths(error));
        Assert.Empty(Logger.Instance.GetOccurrences(entries[1]));
        Assert.True(Logger.Instance.HasErrors());

        Logger.Instance.Clear();
        Assert.Empty(Logger.Instance.LogEntries);
        Assert.False(Logger.Instance.HasErrors());
    }

    [Fact]
    public void OccurrencesBeyondTheLimit_AreCountedButNotRecorded()
    {
        Logger.Instance.Clear();
        for (int i = 0; i < Logger.MaxRecordedOccurrences + 5; i++)
        {
            Logger.Instance.AddWarning("Path too long", "p" + i.ToString(CultureInfo.InvariantCulture));
        }

        var entry = Assert.Single(Logger.Instance.LogEntries);
        Assert.Equal(Logger.MaxRecordedOccurrences + 5, entry.Occurrences);
        Assert.Equal(5, entry.UnrecordedPathCount);
        Assert.Equal(Logger.MaxRecordedOccurrences, Logger.Instance.GetOccurrences(entry).Count);
        Logger.Instance.Clear();
    }

    [Fact]
    public void SaveLog_WritesOneCsvRowPerEntryOrPerOccurrence()
    {
        Logger.Instance.Clear();
        Logger.Instance.AddError("Denied, twice", @"C:\A");
        Logger.Instance.AddError("Denied, twice", @"C:\B");
        Logger.Instance.AddWarning("Skipped", @"C:\C");
        string perEntry = Path.GetTempFileName();
        string perOccurrence = Path.GetTempFileName();
        try
        {
            Logger.Instance.SaveLog(perEntry, false);
            Logger.Instance.SaveLog(perOccurrence, true);

            var rows = File.ReadAllLines(perEntry);
            Assert.Equal(3, rows.Length);
            Assert.EndsWith(@",Error,""Denied, twice"",C:\A,2", rows[1]);
            Assert.EndsWith(@",Warning,Skipped,C:\C,1", rows[2]);
            Assert.Equal(4, File.ReadAllLines(perOccurrence).Length);
        }
        finally
        {
            File.Delete(perEntry);
            File.Delete(perOccurrence);
            Logger.Instance.Clear();
        }
    }

    [Fact]
    public void ImportedEntry_KeepsItsSavedOccurrences()
    {
        Logger.Instance.Clear();
        var entry = new LogEntry { Severity = LogEntry.ErrorSeverity.Error, Message = "m", RelatedPath = "a", RawMessage = "m", Occurrences = 2 };
        var occurrences = new[] { new LogOccurrence("a", DateTime.MinValue), new LogOccurrence("b", DateTime.MinValue) };

        Logger.Instance.AddImported(entry, occurrences);

        Assert.Same(entry, Assert.Single(Logger.Instance.LogEntries));
        Assert.Equal(new[] { "a", "b" }, Logger.Instance.GetAllRelatedPaths(entry));
        Logger.Instance.Clear();
    }
}

/// <summary>
/// Jobs 25 and 26 (scheduled task arguments, command line): option parsing as CommandLineParser
/// does it, the switches a scheduled task writes read back by the same parser, and the
/// unattended run's timestamp and purge rules. Options whose names are hidden strings are
/// written with the accessor's placeholder, as the parser's table holds them.
/// </summary>
public class ServicesCommandLineTests
{
    private static string Option(int key) => "/" + ResourceStringLoader.GetString(key);

    [Fact]
    public void Options_AreParsedWithColonOrNextArgumentValues()
    {
        var parser = CommandLineParser.Create(new[] { @"/projectFile:C:\p.psp", "-sendEmailAddress", "a@b.c", Option(401143109) });

        Assert.False(parser.HasErrors);
        Assert.True(parser.TryGetOption("PROJECTFILE", out var project));
        Assert.Equal(@"C:\p.psp", project);
        Assert.True(parser.TryGetOption("sendEmailAddress", out var address));
        Assert.Equal("a@b.c", address);
        Assert.True(parser.HasFlagOne());
        Assert.True(parser.HasFailed());
        Assert.False(parser.HasPositionalArgs());
    }

    [Fact]
    public void ScheduledTaskSwitches_AreReadBackUnderTheirOwnNames()
    {
        string With(string switchText, string value) => switchText.Trim() + value;
        var parser = CommandLineParser.Create(new[]
        {
            With(GlobalStrings.CommandLineSwitches.ProjStart, @"C:\p.psp"),
            With(GlobalStrings.CommandLineSwitches.ExportFile, @"C:\r.csv;C:\r.xlsx"),
            With(GlobalStrings.CommandLineSwitches.Email, "a@b.c"),
            GlobalStrings.CommandLineSwitches.NoCompressAttachment.Trim(),
            With(GlobalStrings.CommandLineSwitches.SaveErrors, @"C:\log.csv"),
            GlobalStrings.CommandLineSwitches.SaveOccurrences.Trim(),
            With(GlobalStrings.CommandLineSwitches.PurgeFiles, "30"),
            GlobalStrings.CommandLineSwitches.AppendDateTime.Trim(),
        });

        Assert.False(parser.HasErrors);
        Assert.Empty(parser.GetWarnings());
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.ProjStart, out var project));
        Assert.Equal(@"C:\p.psp", project);
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.ExportFile, out var exports));
        Assert.Equal(new[] { @"C:\r.csv", @"C:\r.xlsx" }, exports.Split(GlobalStrings.Common.ExportPathsSeparator));
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.CompressAttachment, out var attachmentType));
        Assert.Equal(GlobalStrings.Common.NoString, attachmentType);
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.SaveErrors, out var log));
        Assert.Equal(@"C:\log.csv", log);
        Assert.True(parser.HasFlagFive());
        Assert.Equal(30, parser.GetLimit());
        Assert.True(parser.HasFlagOne());
    }

    [Fact]
    public void UnknownOption_IsAnErrorAndItsValueIsNotPositional()
    {
        var parser = CommandLineParser.Create(new[] { "/bogus", "value" });

        Assert.True(parser.HasErrors);
        Assert.Empty(parser.GetPositionalArgs());
        Assert.True(parser.HasFailed());
    }

    [Fact]
    public void FlagGivenAValue_IsAnErrorAndNotRecorded()
    {
        var parser = CommandLineParser.Create(new[] { Option(401143109) + ":x" });

        Assert.True(parser.HasErrors);
        Assert.False(parser.HasFlagOne());
    }

    [Fact]
    public void PurgeAge_MustBeOneTo99999_AndWarnsWithoutTheTimestampFlag()
    {
        Assert.True(CommandLineParser.Create(new[] { Option(401143150) + ":0" }).HasErrors);
        Assert.True(CommandLineParser.Create(new[] { Option(401143150) + ":+5" }).HasErrors);

        var parser = CommandLineParser.Create(new[] { Option(401143150) + ":30" });
        Assert.False(parser.HasErrors);
        Assert.Equal(30, parser.GetLimit());
        Assert.Single(parser.GetWarnings());
    }

    [Fact]
    public void ValueOption_WithoutValue_IsAnError()
    {
        var parser = CommandLineParser.Create(new[] { "/emailSubject", "/projectFile:C:\\p.psp" });

        Assert.True(parser.HasErrors);
        Assert.False(parser.TryGetOption("emailSubject", out _));
    }

    [Fact]
    public void PositionalText_IsUsedOnlyWithoutOptions_AndExtraTextWarns()
    {
        var parser = CommandLineParser.Create(new[] { @"C:\Data", @"C:\Other" });

        Assert.True(parser.HasPositionalArgs());
        Assert.False(parser.HasFailed());
        Assert.Equal(@"C:\Data", parser.GetPositionalArgs()[0]);
        Assert.Single(parser.GetWarnings());
        Assert.False(CommandLineParser.Create(new[] { @"C:\Data", "/projectFile:C:\\p.psp" }).HasPositionalArgs());
    }

    [Fact]
    public void QuoteArgument_EscapesQuotesAndTrailingBackslashes()
    {
        Assert.Equal("\"a\\\\\\\"b\"", CommandLineParser.QuoteArgument("a\\\"b"));
        Assert.Equal("\"C:\\dir\\\\\"", CommandLineParser.QuoteArgument("C:\\dir\\"));
        Assert.Equal("\"C:\\My Files\\r.csv\"", CommandLineParser.QuoteArgument("C:\\My Files\\r.csv"));
    }

    [Fact]
    public void AppendTimestamp_PutsTheStampBeforeTheExtension()
    {
        var time = new DateTime(2024, 3, 2, 14, 30, 5);

        Assert.Equal(@"C:\out_20240302_143005.xlsx", CommandRunner.AppendTimestamp(@"C:\out.xlsx", time));
        Assert.Equal("out_20240302_143005", CommandRunner.AppendTimestamp("out", time));
    }

    [Fact]
    public void IsExpiredReport_MatchesOnlyStampedCopiesOlderThanTheCutoff()
    {
        var cutoff = new DateTime(2024, 1, 10);

        Assert.True(CommandRunner.IsExpiredReport("r_20240101_120000.csv", "r.csv", cutoff));
        Assert.False(CommandRunner.IsExpiredReport("r_20240111_120000.csv", "r.csv", cutoff));
        Assert.False(CommandRunner.IsExpiredReport("r_20241301_120000.csv", "r.csv", cutoff));
        Assert.False(CommandRunner.IsExpiredReport("rx20240101_120000.csv", "r.csv", cutoff));
        Assert.False(CommandRunner.IsExpiredReport("r_20240101_120000.xlsx", "r.csv", cutoff));
    }
}

/// <summary>
/// Jobs 23 and 31: sending stops before any network call when nothing can be sent, and the
/// licensed features stop at their gate on this build.
/// </summary>
public class ServicesEmailAndLicenceTests
{
    [Fact]
    public void SmtpSend_RefusesMissingRecipientsAndServer()
    {
        var settings = new GlobalSettings();

        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", "", "b", Array.Empty<string>(), 30));
        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", " ; ", "b", Array.Empty<string>(), 30));
        settings.EmailSMTPServer = string.Empty;
        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", "a@b.c", "b", Array.Empty<string>(), 30));
    }

    [Fact]
    public async Task OAuthProviderWithoutSignIn_IsRefusedBeforeSending()
    {
        var settings = new GlobalSettings { EmailTypeGmail = true };

        Assert.Throws<InvalidOperationException>(() => EmailSender.SendEmail(settings, "s", "a@b.c", "b", Array.Empty<string>(), 30));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new GmailSender(settings).GetStatusAsync());
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new O365EmailSender(settings).GetStatusAsync());
    }

    [Fact]
    public void FreeEdition_StopsAtTheFeatureGate()
    {
        var ex = Assert.Throws<LicenseException>(() => LicenseHelper.EnsureFeatureLicensed("Scheduler", new License()));
        Assert.Contains("Scheduler", ex.Message);
    }

    [Fact]
    public void TrialKeyAndEnteredKeys_AreRefusedAndNotStored()
    {
        var before = GlobalSettings.Instance.License.LicenseKey;

        Assert.Throws<LicenseException>(() => LicenseHelper.InstallLicense(Ciphers.TrialKey, true, true));
        Assert.Throws<LicenseException>(() => LicenseHelper.InstallLicense("ABCD-1234", true, true));

        Assert.Equal(before, GlobalSettings.Instance.License.LicenseKey);
        Assert.False(LicenseHelper.HasTrialLicenseOfType(LicenseType.Trial));
    }
}
