using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 23, 25, 26, 29 and 31: the settings' first save, the OAuth provider names, the scheduled
/// task's switches as the command-line run reads them, and the licence message the main window
/// listens for. Names that are hidden strings are the accessor's placeholders on this build.
/// </summary>
[Collection("Logger")]
public sealed class OptionsSwitchesLicenceMessagesTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("options-switches-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // On a machine where the common application data folder holds no program folder yet,
    // the first save creates it and the settings read back.
    [Fact]
    public void FirstSave_OnANewMachine_CreatesTheFolderAndReadsBack()
    {
        var previous = GlobalSettings.Instance;
        string folder = PathCommon.GetCommonAppDataFolderPath();
        string aside = folder + "." + Guid.NewGuid().ToString("N");
        bool existed = Directory.Exists(folder);
        if (existed)
            Directory.Move(folder, aside);
        try
        {
            GlobalSettings.Instance = new GlobalSettings { Language = "de-DE", ThreadLimit = 3 };
            GlobalSettings.Save();

            GlobalSettings loaded = GlobalSettings.TryLoad(GlobalSettings.GetGlobalSettingsFilePath());
            Assert.Equal("de-DE", loaded.Language);
            Assert.Equal(3, loaded.ThreadLimit);
        }
        finally
        {
            GlobalSettings.Instance = previous;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            if (existed)
                Directory.Move(aside, folder);
        }
    }

    // The provider name each sender stores is the one the e-mail step and the command-line
    // token refresh compare with, so each reaches its own sender (which stops at the missing
    // sign-in before any network call) instead of refusing an unknown provider.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StoredProviderName_ReachesItsOwnSender(bool gmail)
    {
        Logger.Instance.Clear();
        var previous = GlobalSettings.Instance;
        var settings = new GlobalSettings
        {
            EmailTypeCustom = false,
            EmailTypeGmail = gmail,
            EmailTypeOffice365 = !gmail,
            OAuthRefreshTokenEncrypted = "not-a-token",
            OAuthProvider = gmail ? GmailSender.ProviderName : O365EmailSender.ProviderName,
        };
        string signInRequired = gmail ? EmailDeliveryStrings.GmailAuthRequired : EmailDeliveryStrings.O365AuthRequired;

        var refused = Assert.Throws<UnauthorizedAccessException>(() => EmailSender.SendTestEmail(settings, "a@b.c"));
        Assert.Equal(signInRequired, refused.Message);

        GlobalSettings.Instance = settings;
        try
        {
            typeof(CommandRunner).GetMethod("RefreshOAuthToken", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
        }
        finally
        {
            GlobalSettings.Instance = previous;
        }
        var error = Assert.Single(Logger.Instance.LogEntries);
        Assert.Equal(ResourceStringLoader.GetString(401144885) + signInRequired, error.Message);
        Logger.Instance.Clear();
    }

    // Jobs 25 and 26: the project and error-log switches as a scheduled task writes them are read
    // back by the parser under the names the task list and the task editor use, and by the
    // command-line run: it goes on to load the named project (which this build's free edition
    // refuses) and saves its log where the task said.
    [Fact]
    public void ScheduledTaskSwitches_AreTheOnesTheRunnerReads_LogFileIncluded()
    {
        Logger.Instance.Clear();
        string project = Path.Combine(_dir, "p.psp");
        string log = Path.Combine(_dir, "log.csv");
        File.WriteAllText(project, string.Empty);
        var parser = CommandLineParser.Create(new[]
        {
            GlobalStrings.CommandLineSwitches.ProjStart.Trim() + project,
            GlobalStrings.CommandLineSwitches.SaveErrors.Trim() + log,
            "/" + ResourceStringLoader.GetString(401143057), // keeps the process running after Finish
        });

        Assert.False(parser.HasErrors);
        Assert.True(parser.TryGetOption(ResourceStringLoader.GetString(401143302), out var listed));
        Assert.Equal(project, listed);
        Assert.True(parser.TryGetOption(GlobalStrings.CommandLineSwitches.SaveErrors, out var logRead));
        Assert.Equal(log, logRead);

        var current = typeof(CommandLineParser).GetField("currentInstance", BindingFlags.NonPublic | BindingFlags.Static)!;
        var previous = current.GetValue(null);
        current.SetValue(null, parser);
        try
        {
            new CommandRunner(_ => { }, _ => { }, () => { }, _ => { }).Execute(false);
        }
        finally
        {
            current.SetValue(null, previous);
        }

        string licenceRefusal = ResourceStringLoader.GetString(401145139) + Environment.UserName + ResourceStringLoader.GetString(401145096);
        Assert.Equal(licenceRefusal, Assert.Single(Logger.Instance.LogEntries).Message);
        Assert.Contains(licenceRefusal, File.ReadAllText(log));
        Logger.Instance.Clear();
    }

    // The message the licence view model sends after a key is saved or removed makes the
    // main window refresh its title and trial offer.
    [Fact]
    public void LicenceChangedMessage_RefreshesTheMainWindowTitleAndTrialOffer()
    {
        var mainViewModel = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        var changed = new List<string>();
        ((INotifyPropertyChanged)mainViewModel).PropertyChanged += (_, e) => changed.Add(e.PropertyName!);

        typeof(MainViewModel).GetMethod("OnTaggedValueReceived", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(mainViewModel, new object[] { mainViewModel, new TaggedValue(new object(), GlobalStrings.MessageSettingsChanged) });

        Assert.Equal(new[] { "WindowTitle", "TrialOfferVisibility" }, changed);
    }
}
