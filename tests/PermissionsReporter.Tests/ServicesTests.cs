/*
 * Tests for the process-wide scan error Logger, CommandLineParser and the unattended CommandRunner
 * steps, the e-mail senders and licence gate, version-file parsing, and loading and copying
 * settings. Shared static state is set for a single test and put back in finally blocks:
 * Logger.Instance, GlobalSettings.Instance, CommandLineParser's current instance and
 * CommandRunner's error notification lines. Classes that touch the Logger join the "Logger"
 * collection, so xUnit does not run them at the same time. Private members are reached by
 * reflection by their names, so renaming one breaks these tests only when they run.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Scan error log: the shared Logger that the log view model, the exports and the
/// command-line run read. Logger is one instance for the process, so these tests run one at a time.
/// </summary>
[Collection("Logger")]
public class ServicesLogTests
{
    [Fact]
    public void RepeatedMessage_IsMergedIntoOneEntryWithItsOccurrences()
    {
        // Clear first because earlier tests in the collection write to the same Logger, and their
        // entries would change the counts below.
        Logger.Instance.Clear();
        Logger.Instance.AddError("Access denied", @"C:\A");
        Logger.Instance.AddError("Access denied", @"C:\B");
        // Same text but warning severity: the test expects this to become a second entry, so
        // entries merge only when severity and message both match.
        Logger.Instance.AddWarning("Access denied", @"C:\C");

        var entries = Logger.Instance.LogEntries;

        // Entry 0 is the merged error with two occurrences; entry 1 is the warning.
        Assert.Equal(2, entries.Count);
        var error = entries[0];
        Assert.Equal(2, error.Occurrences);
        // RelatedPath keeps the first path logged for the entry, and LastRelatedPath keeps the
        // most recent one.
        Assert.Equal(@"C:\A", error.RelatedPath);
        Assert.Equal(@"C:\B", error.LastRelatedPath);
        Assert.Equal(new[] { @"C:\A", @"C:\B" }, Logger.Instance.GetOccurrences(error).Select(o => o.Path));
        Assert.Equal(new[] { @"C:\A", @"C:\B" }, Logger.Instance.GetAllRelatedPaths(error));
        // The warning was logged once, and the test expects its occurrence list to be empty.
        Assert.Empty(Logger.Instance.GetOccurrences(entries[1]));
        Assert.True(Logger.Instance.HasErrors());

        // Clear empties the entries, and HasErrors then reports false.
        Logger.Instance.Clear();
        Assert.Empty(Logger.Instance.LogEntries);
        Assert.False(Logger.Instance.HasErrors());
    }

    [Fact]
    public void OccurrencesBeyondTheLimit_AreCountedButNotRecorded()
    {
        Logger.Instance.Clear();
        // With a limit of N, this loop logs N + 5 warnings, each with a different path, and all of
        // them merge into one entry.
        for (int i = 0; i < Logger.MaxRecordedOccurrences + 5; i++)
        {
            // InvariantCulture makes the paths read p0, p1, … whatever the current culture is.
            Logger.Instance.AddWarning("Path too long", "p" + i.ToString(CultureInfo.InvariantCulture));
        }

        var entry = Assert.Single(Logger.Instance.LogEntries);
        // The count includes every occurrence; only N paths are stored, and the other 5 are
        // counted in UnrecordedPathCount.
        Assert.Equal(Logger.MaxRecordedOccurrences + 5, entry.Occurrences);
        Assert.Equal(5, entry.UnrecordedPathCount);
        Assert.Equal(Logger.MaxRecordedOccurrences, Logger.Instance.GetOccurrences(entry).Count);
        Logger.Instance.Clear();
    }

    [Fact]
    public void SaveLog_WritesOneCsvRowPerEntryOrPerOccurrence()
    {
        Logger.Instance.Clear();
        // The message contains a comma, so the CSV writer has to quote it.
        Logger.Instance.AddError("Denied, twice", @"C:\A");
        Logger.Instance.AddError("Denied, twice", @"C:\B");
        Logger.Instance.AddWarning("Skipped", @"C:\C");
        // GetTempFileName creates empty files that SaveLog then overwrites; the finally block
        // deletes them.
        string perEntry = Path.GetTempFileName();
        string perOccurrence = Path.GetTempFileName();
        try
        {
            // false writes one row per entry; true writes one row per recorded occurrence.
            Logger.Instance.SaveLog(perEntry, false);
            Logger.Instance.SaveLog(perOccurrence, true);

            var rows = File.ReadAllLines(perEntry);
            // Three lines: one line before the entries, then one for each of the two entries.
            Assert.Equal(3, rows.Length);
            // The row ends with the severity, the quoted message, the first path and the
            // occurrence count 2. The column before the severity is not checked.
            Assert.EndsWith(@",Error,""Denied, twice"",C:\A,2", rows[1]);
            Assert.EndsWith(@",Warning,Skipped,C:\C,1", rows[2]);
            // Four lines: the first line, two rows for the error's recorded occurrences and one
            // row for the warning, which has no recorded occurrences.
            Assert.Equal(4, File.ReadAllLines(perOccurrence).Length);
        }
        finally
        {
            File.Delete(perEntry);
            File.Delete(perOccurrence);
            // Cleanup is in finally, so a failed assertion leaves neither temp files nor log
            // entries for the next test.
            Logger.Instance.Clear();
        }
    }

    [Fact]
    public void ImportedEntry_KeepsItsSavedOccurrences()
    {
        Logger.Instance.Clear();
        // Occurrences is set to 2 to match the two occurrence records passed with the entry.
        var entry = new LogEntry { Severity = LogEntry.ErrorSeverity.Error, Message = "m", RelatedPath = "a", RawMessage = "m", Occurrences = 2 };
        var occurrences = new[] { new LogOccurrence("a", DateTime.MinValue), new LogOccurrence("b", DateTime.MinValue) };

        Logger.Instance.AddImported(entry, occurrences);

        // Assert.Same shows that AddImported stores the given LogEntry object itself and does not
        // merge it into a new one.
        Assert.Same(entry, Assert.Single(Logger.Instance.LogEntries));
        // The related paths come from the imported occurrence records, "a" then "b".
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
    /// <summary>
    /// Option builds "/" followed by the text the loader returns for the key; the parser also
    /// accepts a "-" prefix, as "-sendEmailAddress" shows.
    /// </summary>
    private static string Option(int key) => "/" + ResourceStringLoader.GetString(key);

    [Fact]
    public void Options_AreParsedWithColonOrNextArgumentValues()
    {
        // Three argument forms: a value joined with a colon, a value given as the next argument,
        // and a bare flag.
        var parser = CommandLineParser.Create(new[] { Option(401143302) + @":C:\p.psp", "-sendEmailAddress", "a@b.c", Option(401143109) });

        Assert.False(parser.HasErrors);
        Assert.True(parser.TryGetOption(ResourceStringLoader.GetString(401143302), out var project));
        Assert.Equal(@"C:\p.psp", project);
        Assert.True(parser.TryGetOption("sendEmailAddress", out var address));
        Assert.Equal("a@b.c", address);
        Assert.True(parser.HasFlagOne());
        // HasFailed is true here even though HasErrors is false; for positional-only input below
        // it is false, so the two flags track different things.
        Assert.True(parser.HasFailed());
        Assert.False(parser.HasPositionalArgs());
    }

    [Fact]
    public void ScheduledTaskSwitches_AreReadBackUnderTheirOwnNames()
    {
        // With trims the switch text and appends the value with no separator, so any separator has
        // to be part of the switch text.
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
        // The lookup uses the untrimmed switch text and still finds the value that was stored
        // under the trimmed form.
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.ProjStart, out var project));
        Assert.Equal(@"C:\p.psp", project);
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.ExportFile, out var exports));
        // The export list arrives as one value, and splitting it on ExportPathsSeparator gives
        // back the two paths.
        Assert.Equal(new[] { @"C:\r.csv", @"C:\r.xlsx" }, exports.Split(GlobalStrings.Common.ExportPathsSeparator));
        // The "no compression" switch is read back as the CompressAttachment option with the value
        // NoString, not as a separate flag.
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.CompressAttachment, out var attachmentType));
        Assert.Equal(GlobalStrings.Common.NoString, attachmentType);
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.SaveErrors, out var log));
        Assert.Equal(@"C:\log.csv", log);
        Assert.True(parser.HasFlagFive());
        // The purge switch with "30" gives a limit of 30. The append-timestamp switch is present,
        // so no warning is raised (GetWarnings is empty above).
        Assert.Equal(30, parser.GetLimit());
        Assert.True(parser.HasFlagOne());
    }

    [Fact]
    public void UnknownOption_IsAnErrorAndItsValueIsNotPositional()
    {
        // "value" is taken as the value of the unknown option, so it is not left as a positional
        // argument.
        var parser = CommandLineParser.Create(new[] { "/bogus", "value" });

        Assert.True(parser.HasErrors);
        Assert.Empty(parser.GetPositionalArgs());
        Assert.True(parser.HasFailed());
    }

    [Fact]
    public void FlagGivenAValue_IsAnErrorAndNotRecorded()
    {
        // A flag written with ":x" is an error, and the flag stays unset.
        var parser = CommandLineParser.Create(new[] { Option(401143109) + ":x" });

        Assert.True(parser.HasErrors);
        Assert.False(parser.HasFlagOne());
    }

    [Fact]
    public void PurgeAge_MustBeOneTo99999_AndWarnsWithoutTheTimestampFlag()
    {
        // 0 is below the range of 1 to 99999, so it is an error.
        Assert.True(CommandLineParser.Create(new[] { Option(401143150) + ":0" }).HasErrors);
        // int.Parse would accept "+5", but the parser rejects it, so its check is stricter than a
        // plain integer parse.
        Assert.True(CommandLineParser.Create(new[] { Option(401143150) + ":+5" }).HasErrors);

        var parser = CommandLineParser.Create(new[] { Option(401143150) + ":30" });
        Assert.False(parser.HasErrors);
        Assert.Equal(30, parser.GetLimit());
        // The only warning is the one for purging without the timestamp switch.
        Assert.Single(parser.GetWarnings());
    }

    [Fact]
    public void ValueOption_WithoutValue_IsAnError()
    {
        // The next argument starts with "/", so it is not taken as the value for emailSubject;
        // that option is an error and is not recorded.
        var parser = CommandLineParser.Create(new[] { "/emailSubject", Option(401143302) + ":C:\\p.psp" });

        Assert.True(parser.HasErrors);
        Assert.False(parser.TryGetOption("emailSubject", out _));
    }

    [Fact]
    public void PositionalText_IsUsedOnlyWithoutOptions_AndExtraTextWarns()
    {
        // Two positional paths with no options: the first is used, and the second raises the
        // single warning.
        var parser = CommandLineParser.Create(new[] { @"C:\Data", @"C:\Other" });

        Assert.True(parser.HasPositionalArgs());
        Assert.False(parser.HasFailed());
        Assert.Equal(@"C:\Data", parser.GetPositionalArgs()[0]);
        Assert.Single(parser.GetWarnings());
        // As soon as an option is present, positional text is not used.
        Assert.False(CommandLineParser.Create(new[] { @"C:\Data", "/projectFile:C:\\p.psp" }).HasPositionalArgs());
    }

    [Fact]
    public void QuoteArgument_EscapesQuotesAndTrailingBackslashes()
    {
        // Input a\"b: the backslash before the quote is doubled and the quote is escaped, giving
        // "a\\\"b". This follows the usual Windows argument-splitting rules.
        Assert.Equal("\"a\\\\\\\"b\"", CommandLineParser.QuoteArgument("a\\\"b"));
        // The trailing backslash is doubled so that it does not escape the closing quote: C:\dir\
        // becomes "C:\dir\\".
        Assert.Equal("\"C:\\dir\\\\\"", CommandLineParser.QuoteArgument("C:\\dir\\"));
        // Backslashes that do not come before a quote stay single, and the space is kept inside
        // the quotes.
        Assert.Equal("\"C:\\My Files\\r.csv\"", CommandLineParser.QuoteArgument("C:\\My Files\\r.csv"));
    }

    [Fact]
    public void AppendTimestamp_PutsTheStampBeforeTheExtension()
    {
        var time = new DateTime(2024, 3, 2, 14, 30, 5);

        // The stamp is yyyyMMdd_HHmmss joined with "_" before the extension: 2 March 2024 14:30:05
        // gives out_20240302_143005.xlsx.
        Assert.Equal(@"C:\out_20240302_143005.xlsx", CommandRunner.AppendTimestamp(@"C:\out.xlsx", time));
        // With no extension, the stamp goes at the end of the name.
        Assert.Equal("out_20240302_143005", CommandRunner.AppendTimestamp("out", time));
    }

    [Fact]
    public void IsExpiredReport_MatchesOnlyStampedCopiesOlderThanTheCutoff()
    {
        var cutoff = new DateTime(2024, 1, 10);

        // With a cutoff of 10 January 2024, a copy stamped 1 January is older and counts as
        // expired.
        Assert.True(CommandRunner.IsExpiredReport("r_20240101_120000.csv", "r.csv", cutoff));
        // A copy stamped 11 January is after the cutoff, so it is kept.
        Assert.False(CommandRunner.IsExpiredReport("r_20240111_120000.csv", "r.csv", cutoff));
        // Month 13 is not a valid date, so the name does not match.
        Assert.False(CommandRunner.IsExpiredReport("r_20241301_120000.csv", "r.csv", cutoff));
        // The stamp has to follow the base name and "_"; "rx" does not match.
        Assert.False(CommandRunner.IsExpiredReport("rx20240101_120000.csv", "r.csv", cutoff));
        // The extension has to equal the report's own extension.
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
        // A default GlobalSettings object; the server is cleared further down to test the server
        // check.
        var settings = new GlobalSettings();

        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", "", "b", Array.Empty<string>(), 30));
        // A recipient list made only of separators and spaces counts as having no recipients.
        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", " ; ", "b", Array.Empty<string>(), 30));
        settings.EmailSMTPServer = string.Empty;
        // Once the recipients are valid, an empty SMTP server is the next thing refused.
        Assert.Throws<ArgumentException>(() => EmailSender.SendEmail(settings, "s", "a@b.c", "b", Array.Empty<string>(), 30));
    }

    [Fact]
    public async Task OAuthProviderWithoutSignIn_IsRefusedBeforeSending()
    {
        var settings = new GlobalSettings { EmailTypeGmail = true };

        // With Gmail selected and no sign-in, SendEmail throws InvalidOperationException, while
        // the provider classes' status checks throw UnauthorizedAccessException.
        Assert.Throws<InvalidOperationException>(() => EmailSender.SendEmail(settings, "s", "a@b.c", "b", Array.Empty<string>(), 30));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new GmailSender(settings).GetStatusAsync());
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new O365EmailSender(settings).GetStatusAsync());
    }

    [Fact]
    public void FreeEdition_StopsAtTheFeatureGate()
    {
        // A default License does not unlock the feature, and the exception message names the
        // feature that was refused.
        var ex = Assert.Throws<LicenseException>(() => LicenseHelper.EnsureFeatureLicensed("Scheduler", new License()));
        Assert.Contains("Scheduler", ex.Message);
    }

    [Fact]
    public void TrialKeyAndEnteredKeys_AreRefusedAndNotStored()
    {
        // The key is saved before the calls so the test can show that neither refused install
        // changed it.
        var before = GlobalSettings.Instance.License.LicenseKey;

        // The trial key is refused with a LicenseException.
        Assert.Throws<LicenseException>(() => LicenseHelper.InstallLicense(Ciphers.TrialKey, true, true));
        Assert.Throws<LicenseException>(() => LicenseHelper.InstallLicense("ABCD-1234", true, true));

        Assert.Equal(before, GlobalSettings.Instance.License.LicenseKey);
        // No trial licence was recorded by the refused installs.
        Assert.False(LicenseHelper.HasTrialLicenseOfType(LicenseType.Trial));
    }
}

/// <summary>
/// Jobs 24 and 26 (unattended run): the export list of the command line written in the formats its
/// extensions name, and the e-mail step that zips the written reports or attaches them separately.
/// CommandRunner reads the process's own command line (CommandLineParser.GetCurrent), so the tests
/// put a parser built from their arguments in its place for the duration of the run. No message is
/// sent: the e-mail settings name a provider that is not signed in, so sending stops before any
/// network call and the run records the failure with the attachment it would have sent.
/// </summary>
[Collection("Logger")]
public sealed class ServicesUnattendedRunTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder, and
    /// Dispose deletes it with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("unattended-run-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static string Option(int key) => "/" + ResourceStringLoader.GetString(key);

    /// <summary>
    /// Sets the private static parser that CommandRunner reads to one built from the test's
    /// arguments, then puts the previous one back even if the run throws.
    /// </summary>
    private static void WithCommandLine(IEnumerable<string> arguments, Action run)
    {
        var current = typeof(CommandLineParser).GetField("currentInstance", BindingFlags.NonPublic | BindingFlags.Static)!;
        var previous = current.GetValue(null);
        current.SetValue(null, CommandLineParser.Create(arguments));
        try
        {
            run();
        }
        finally
        {
            // The static error notification lines last across runs, so they are cleared to keep
            // one test's errors out of the next.
            current.SetValue(null, previous);
            ((List<string>)typeof(CommandRunner).GetField("_errorNotificationLines", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
        }
    }

    /// <summary>
    /// RunExports is private and static, so it is called by reflection with no arguments.
    /// </summary>
    private static void RunExports() =>
        typeof(CommandRunner).GetMethod("RunExports", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);

    // The export list (the step Execute(true) runs; Execute itself is not called, because its
    // Finish writes the error log under the common application data folder): one timestamp for the
    // batch, empty entries dropped, each format from its extension.
    [Fact]
    public void UnattendedRun_WritesEachListedReportInItsFormat_WithOneSharedTimestamp()
    {
        Logger.Instance.Clear();
        // ";;" leaves an empty entry in the list, which the run drops, so only two files are
        // expected.
        string exports = Path.Combine(_dir, "r.csv") + ";;" + Path.Combine(_dir, "r.xml");

        WithCommandLine(new[] { Option(401143518) + ":" + exports, Option(401143109) }, RunExports);

        Assert.False(Logger.Instance.HasErrors());
        // Ordinal order puts the .csv name before the .xml name.
        var files = Directory.GetFiles(_dir).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
        Assert.Equal(2, files.Length);
        Assert.Matches(@"^r_\d{8}_\d{6}\.csv$", files[0]);
        // Both files carry the same timestamp: the XML name is the CSV name with the extension
        // changed.
        Assert.Equal(Path.ChangeExtension(files[0], ".xml"), files[1]);
        // The XML report loads as a well-formed document.
        Assert.NotNull(System.Xml.Linq.XDocument.Load(Path.Combine(_dir, files[1])).Root);
        Logger.Instance.Clear();
    }

    [Fact]
    public void ExportReport_RefusesAnExtensionWithNoFormat()
    {
        string path = Path.Combine(_dir, "r.txt");

        // Assert.Throws checks for the exact Exception type; the .txt extension matches no format,
        // and no file is created.
        Assert.Throws<Exception>(() => CommandRunner.ExportReport(path, new ExportReportViewModel()));
        Assert.Empty(Directory.GetFiles(_dir));
    }

    // The written reports go to the e-mail step zipped by default and separately with the
    // scheduler's "no compression" switch; the temporary zip folder is removed either way.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WrittenReports_AreZippedOrAttachedSeparately_AsTheSwitchSays(bool zipped)
    {
        Logger.Instance.Clear();
        var previousSettings = GlobalSettings.Instance;
        // Gmail is selected but not signed in, so sending stops before any network call and the
        // failure is logged.
        GlobalSettings.Instance = new GlobalSettings { EmailTypeCustom = false, EmailTypeGmail = true };
        string csv = Path.Combine(_dir, "r.csv");
        string attachmentSwitch = zipped ? GlobalStrings.CommandLineSwitches.CompressAttachment : GlobalStrings.CommandLineSwitches.NoCompressAttachment;
        try
        {
            WithCommandLine(new[] { Option(401143518) + ":" + csv, GlobalStrings.CommandLineSwitches.Email.Trim() + "a@b.c", attachmentSwitch.Trim() },
                RunExports);
        }
        finally
        {
            GlobalSettings.Instance = previousSettings;
        }

        // The report is written even though the e-mail step fails.
        Assert.True(File.Exists(csv));
        // The only error entry is the send failure, and its RelatedPath holds the attachment it
        // tried to send.
        var failure = Assert.Single(Logger.Instance.LogEntries, e => e.Severity == LogEntry.ErrorSeverity.Error);
        if (zipped)
        {
            Assert.Equal("Reports.zip", Path.GetFileName(failure.RelatedPath));
            Assert.StartsWith(Path.GetTempPath(), failure.RelatedPath);
            // The zip was built in a folder under the temp path, and that folder is gone after the
            // run.
            Assert.False(Directory.Exists(Path.GetDirectoryName(failure.RelatedPath)));
        }
        else
        {
            // With separate attachments there is no single attachment path, so RelatedPath is
            // empty.
            Assert.Equal(string.Empty, failure.RelatedPath);
        }
        Logger.Instance.Clear();
    }

    [Fact]
    public void EmailStep_WithoutSettingsOrReports_RecordsAnErrorAndSendsNothing()
    {
        Logger.Instance.Clear();
        var previousSettings = GlobalSettings.Instance;
        // An empty SMTP server makes the send with a report fail before any connection.
        GlobalSettings.Instance = new GlobalSettings { EmailSMTPServer = string.Empty };
        var send = typeof(CommandRunner).GetMethod("SendReportsByEmail", BindingFlags.NonPublic | BindingFlags.Static)!;
        string csv = Path.Combine(_dir, "r.csv");
        File.WriteAllText(csv, "x");
        try
        {
            WithCommandLine(new[] { GlobalStrings.CommandLineSwitches.Email.Trim() + "a@b.c" }, () =>
            {
                // The first call passes no reports, and the second passes one report but has no
                // server; each logs one error.
                send.Invoke(null, new object[] { new List<string>() });
                send.Invoke(null, new object[] { new List<string> { csv } });
            });
        }
        finally
        {
            GlobalSettings.Instance = previousSettings;
        }

        var errors = Logger.Instance.LogEntries.Where(e => e.Severity == LogEntry.ErrorSeverity.Error).Select(e => e.Message).ToArray();
        // The two error messages are expected in the order of the calls.
        Assert.Equal(new[] { ResourceStringLoader.GetString(401145025), ResourceStringLoader.GetString(401144968) }, errors);
        Logger.Instance.Clear();
    }
}

/// <summary>
/// The messages the OAuth providers send, built from the report files and read back.
/// The SMTP path connects before it builds its message, so it has no such seam; Gmail's builder is
/// private and is reached by name.
/// </summary>
public sealed class ServicesEmailMessageTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("email-message-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Returns a CSV, a zip holding r.json, and a path that does not exist, so the builders are
    /// tested on skipping missing files.
    /// </summary>
    private string[] WriteReports()
    {
        string csv = Path.Combine(_dir, "r.csv");
        string zip = Path.Combine(_dir, "Reports.zip");
        File.WriteAllText(csv, "Path,Account\r\nC:\\A,Users\r\n");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using var writer = new StreamWriter(archive.CreateEntry("r.json").Open());
            writer.Write("{}");
        }
        return new[] { csv, zip, Path.Combine(_dir, "missing.xlsx") };
    }

    [Fact]
    public void GmailMessage_CarriesTheHtmlBodyAndEachExistingFile()
    {
        string[] files = WriteReports();
        // CreateGmailMessage is private and static, so it is called by reflection using its name.
        var build = typeof(GmailSender).GetMethod("CreateGmailMessage", BindingFlags.NonPublic | BindingFlags.Static)!;

        // Recipients mixing ";" and "," with a trailing comma should give exactly two addresses.
        var message = (Google.Apis.Gmail.v1.Data.Message)build.Invoke(null, new object[] { "a@b.c; d@e.f,", "Report", "<p>Done</p>", files })!;

        // Raw is base64url without padding. Mapping '-' and '_' back and padding to a multiple of
        // four lets Convert decode it; for example, length 10 gets two '=' and length 12 gets
        // none.
        string raw = message.Raw.Replace('-', '+').Replace('_', '/');
        raw = raw.PadRight(raw.Length + ((4 - (raw.Length % 4)) % 4), '=');
        var mime = MimeKit.MimeMessage.Load(new MemoryStream(Convert.FromBase64String(raw)));
        Assert.Equal(new[] { "a@b.c", "d@e.f" }, mime.To.Mailboxes.Select(m => m.Address));
        Assert.Equal("Report", mime.Subject);
        Assert.Equal("<p>Done</p>", mime.HtmlBody);
        var attachments = mime.Attachments.OfType<MimeKit.MimePart>().ToArray();
        // missing.xlsx is skipped, so only the two files that exist are attached, in the order
        // given.
        Assert.Equal(new[] { "r.csv", "Reports.zip" }, attachments.Select(a => a.FileName));
        using var content = new MemoryStream();
        // The zip is decoded from its transfer encoding and opened, to show that the attachment
        // bytes survived intact.
        attachments[1].Content.DecodeTo(content);
        content.Position = 0;
        using var archive = new ZipArchive(content, ZipArchiveMode.Read);
        Assert.Equal("r.json", Assert.Single(archive.Entries).FullName);
    }

    [Fact]
    public void GmailMessage_WithNoExistingFile_IsASingleHtmlBody()
    {
        var build = typeof(GmailSender).GetMethod("CreateGmailMessage", BindingFlags.NonPublic | BindingFlags.Static)!;

        var message = (Google.Apis.Gmail.v1.Data.Message)build.Invoke(null, new object[] { "a@b.c", "s", "<b>x</b>", new[] { Path.Combine(_dir, "gone.csv") } })!;

        // The raw text carries no '=' padding.
        Assert.DoesNotContain('=', message.Raw);
        string raw = message.Raw.Replace('-', '+').Replace('_', '/');
        raw = raw.PadRight(raw.Length + ((4 - (raw.Length % 4)) % 4), '=');
        var mime = MimeKit.MimeMessage.Load(new MemoryStream(Convert.FromBase64String(raw)));
        // With no file attached, the body is a single HTML TextPart and not a multipart.
        var body = Assert.IsType<MimeKit.TextPart>(mime.Body);
        Assert.True(body.IsHtml);
        // TrimEnd removes the line break that MIME encoding can add after the text.
        Assert.Equal("<b>x</b>", body.Text.TrimEnd());
    }

    [Fact]
    public void GraphMessage_CarriesEachExistingFileAsBase64()
    {
        string[] files = WriteReports();

        var json = O365EmailSender.CreateGraphMessage("a@b.c;d@e.f", "Report", "<p>Done</p>", files);

        var message = json["message"]!;
        Assert.Equal(new[] { "a@b.c", "d@e.f" }, message["toRecipients"]!.AsArray().Select(r => (string?)r!["emailAddress"]!["address"]));
        var attachments = message["attachments"]!.AsArray();
        Assert.Equal(new[] { "r.csv", "Reports.zip" }, attachments.Select(a => (string?)a!["name"]));
        // contentBytes holds the file's exact bytes in base64.
        Assert.Equal(File.ReadAllBytes(files[0]), Convert.FromBase64String((string)attachments[0]!["contentBytes"]!));
        // When no listed file exists, the message has no attachments property at all.
        Assert.Null(O365EmailSender.CreateGraphMessage("a@b.c", "s", "b", new[] { files[2] })["message"]!["attachments"]);
    }
}

/// <summary>
/// The update check reads the published version file and shows the banner only when that
/// version is above the running one (MainViewModel compares the two Version values).
/// </summary>
public class ServicesVersionTests
{
    [Fact]
    public void PublishedVersion_IsReadFromTheFirstLine_AndComparedByNumber()
    {
        var running = new Version(3, 2, 0, 0);

        // The "v" prefix and the lines after the first are ignored. 3.10 is above 3.2 because
        // minor 10 > 2, whereas a string comparison would put "3.10" first.
        Assert.True(running < VersionHelper.ParseVersion("v3.10\r\nRelease notes\r\n"));
        // Surrounding spaces are trimmed; 3.2.1 has build 1 > 0, so it is newer.
        Assert.True(running < VersionHelper.ParseVersion(" 3.2.1 "));
        // The same version does not count as newer, so no banner is shown.
        Assert.False(running < VersionHelper.ParseVersion("3.2.0"));
        Assert.False(running < VersionHelper.ParseVersion("V3.1.9.9"));
    }

    [Fact]
    public void UnreadableVersionFile_Throws()
    {
        // An HTML error page, an empty file and a non-numeric part all throw, so the caller never
        // gets a version from them.
        Assert.ThrowsAny<Exception>(() => VersionHelper.ParseVersion("<html><body>Not found</body></html>"));
        Assert.ThrowsAny<Exception>(() => VersionHelper.ParseVersion(""));
        Assert.ThrowsAny<Exception>(() => VersionHelper.ParseVersion("3.x"));
    }
}

/// <summary>
/// The settings file of an older version (fewer members) and the copy the options dialog
/// edits. AppSettings/RegistrySettings keep their values only in the registry, which this build
/// cannot reach, so they have no test here.
/// </summary>
public sealed class ServicesSettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("settings-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void OlderSettingsFile_KeepsItsValues_AndDefaultsTheMissingOnes()
    {
        string path = Path.Combine(_dir, "UserSettings.xml");
        // The XML carries the data-contract namespace and only two members, as an older, shorter
        // settings file would.
        File.WriteAllText(path,
            "<UserSettingsFile xmlns=\"http://schemas.datacontract.org/2004/07/PermissionsReporter.Settings\">" +
            "<GridPageSize>50</GridPageSize><ThreadLimit>8</ThreadLimit></UserSettingsFile>");

        GlobalSettings loaded = GlobalSettings.TryLoad(path);

        Assert.Equal(50, loaded.GridPageSize);
        Assert.Equal(8, loaded.ThreadLimit);
        var defaults = new GlobalSettings();
        // The members missing from the file get the same values a new GlobalSettings has.
        Assert.Equal(defaults.LdapBatchSize, loaded.LdapBatchSize);
        Assert.Equal(defaults.MaxLogFileEntries, loaded.MaxLogFileEntries);
        Assert.Equal(defaults.EmailSubject, loaded.EmailSubject);
        Assert.Equal(defaults.PermissionMergeMode, loaded.PermissionMergeMode);
        Assert.True(loaded.EnableAutoUpdateChecks);
        // The licence and the trial licence list are not null even though the file has neither.
        Assert.NotNull(loaded.License);
        Assert.Empty(loaded.TrialLicenses);
    }

    [Fact]
    public void DialogCopy_IsIndependentOfTheLiveSettings()
    {
        var live = new GlobalSettings { ThreadLimit = 2, EmailSMTPServer = "mail.example.org", EmailSMTPPort = 2525 };

        // DeepCopy gives the options dialog an object whose edits do not reach the live settings
        // until they are applied.
        var copy = live.DeepCopy();
        copy.ThreadLimit = 6;
        // Adding to the copy's list leaves the live list empty, so the list is not shared.
        copy.TrialLicenses.Add(new License());

        Assert.Equal(2, live.ThreadLimit);
        Assert.Empty(live.TrialLicenses);
        Assert.Equal("mail.example.org", copy.EmailSMTPServer);
        Assert.Equal(2525, copy.EmailSMTPPort);
        // The License object is copied as well, not shared.
        Assert.NotSame(live.License, copy.License);
    }
}
