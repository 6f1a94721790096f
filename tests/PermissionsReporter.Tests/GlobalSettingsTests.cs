/*
 * Checks how GlobalSettings is stored and how its properties behave. A settings object is written
 * with DataContractSerializer to a temporary file and read back through TryLoad. A malformed file
 * must be moved aside. The setters must clamp values, fall back to defaults and apply provider
 * presets. xUnit builds a new instance for each test, so each test gets its own GUID-named folder
 * from the constructor, and Dispose deletes that folder with all its contents.
 */
using System.Runtime.Serialization;
using System.Xml;
using PermissionsReporter.Core.Settings;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// GlobalSettings saves to a fixed file under the common application data folder, so these tests
/// write the same data contract to a temporary file and read it back with GlobalSettings.TryLoad.
/// </summary>
public sealed class GlobalSettingsTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each instance's folder name is unique
    /// and fits in a path.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "PermissionsReporterTests", Guid.NewGuid().ToString("N"));

    public GlobalSettingsTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        // The recursive delete also removes any .corrupt file a test left behind.
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void SettingsWrittenAndReadBack()
    {
        var settings = new GlobalSettings
        {
            Language = "de-DE",
            LdapBatchSize = 250,
            ThreadLimit = 4,
            PermissionMergeMode = PermissionMergeMode.Shared,
            EmailFromAddress = "reports@example.org"
        };
        string path = Path.Combine(_folder, "UserSettings.xml");
        // The using block disposes the writer before TryLoad runs, so the file is flushed and
        // closed when it is read.
        using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, CheckCharacters = false }))
        {
            new DataContractSerializer(typeof(GlobalSettings)).WriteObject(writer, settings);
        }

        GlobalSettings loaded = GlobalSettings.TryLoad(path);

        Assert.Equal("de-DE", loaded.Language);
        Assert.Equal(250, loaded.LdapBatchSize);
        Assert.Equal(4, loaded.ThreadLimit);
        Assert.Equal(PermissionMergeMode.Shared, loaded.PermissionMergeMode);
        Assert.Equal("reports@example.org", loaded.EmailFromAddress);
        // License was never assigned, yet the loaded object must carry a License whose key is an
        // empty string rather than null.
        Assert.Equal(string.Empty, loaded.License.LicenseKey);
    }

    [Fact]
    public void CorruptFile_IsSetAsideAndGivesNull()
    {
        string path = Path.Combine(_folder, "UserSettings.xml");
        // The element is never closed, so the XML is malformed and reading it fails.
        File.WriteAllText(path, "<UserSettingsFile><unclosed>");

        Assert.Null(GlobalSettings.TryLoad(path));
        // After the failed load the original name is gone and a file exists under the same name
        // plus ".corrupt".
        Assert.False(File.Exists(path));
        Assert.True(File.Exists(path + ".corrupt"));
    }

    [Fact]
    public void LdapBatchSize_IsClamped()
    {
        // The range is 10 to 500: 5000 is stored as 500, and 1 (below the range) is stored as 10.
        var settings = new GlobalSettings { LdapBatchSize = 5000 };
        Assert.Equal(500, settings.LdapBatchSize);

        settings.LdapBatchSize = 1;
        Assert.Equal(10, settings.LdapBatchSize);
    }

    [Fact]
    public void LdapQueryTimeout_FallsBackToThirtySeconds()
    {
        // A zero timeout is not used as given; the derived TimeSpan falls back to 30 seconds.
        var settings = new GlobalSettings { LdapQueryTimeoutSeconds = 0 };

        Assert.Equal(TimeSpan.FromSeconds(30), settings.LdapQueryTimeout);
    }

    [Fact]
    public void PresetEmailProvider_OverridesServerPortAndSsl()
    {
        // With the custom type off and a preset type on, the getters report the preset's server,
        // port 587 and SSL on, whatever values are assigned here.
        var settings = new GlobalSettings
        {
            EmailTypeCustom = false,
            EmailTypeGmail = true,
            EmailSMTPServer = "mail.example.org",
            EmailSMTPPort = 25,
            EmailEnableSSL = false
        };

        Assert.Equal("smtp.gmail.com", settings.EmailSMTPServer);
        Assert.Equal(587, settings.EmailSMTPPort);
        Assert.True(settings.EmailEnableSSL);
    }
}
