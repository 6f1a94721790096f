/*
 * Holds application-wide settings as a lazily loaded singleton, saved as indented XML through
 * DataContractSerializer. The Instance getter takes a lock, loads the common app-data file on
 * first use and falls back to a defaults-filled object when the file is missing or unreadable.
 * Save writes that same instance back. Defaults runs both from the constructor and before
 * deserialization, so members absent from a stored file keep their defaults. Email host, port and
 * SSL getters override stored values for the Gmail and Office 365 types. OAuth tokens and the
 * proxy password are encrypted by their getters, and the plaintext copies are cleared before
 * writing.
 */
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using PermissionsReporter.Core.FileSystem;
using System.Security.Cryptography;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;

namespace PermissionsReporter.Core.Settings;

#pragma warning disable CS1591 // DataMember properties - XML docs on a [DataContract] are not meaningful XML
[DataContract(Name = "UserSettingsFile", Namespace = "http://schemas.datacontract.org/2004/07/PermissionsReporter.Settings")]
public class GlobalSettings
{
    /// <summary>
    /// Shared instance. It stays null until Instance is first read or assigned.
    /// </summary>
    private static GlobalSettings _rootSettings;
    /// <summary>
    /// Guards loading and replacing the shared instance, so concurrent first reads load the file
    /// only once.
    /// </summary>
    private readonly static Lock _lock = new();

    public GlobalSettings()
    {
        Defaults();
    }

    /// <summary>
    /// The element that marks an export configuration file (ExportReportViewModel writes it under
    /// the Settings root).
    /// </summary>
    public const string ExportSettingsNode = "ExportConfig";

    public static GlobalSettings Instance
    {
        get
        {
            using (_lock.EnterScope())
            {
                if (_rootSettings == null)
                {
                    // Assigns _rootSettings itself, which stays null when the file is missing or
                    // corrupt.
                    DeSerializeGlobalSettings();
                }

                // A fresh defaults object is stored, so later reads return it and do not retry the
                // file.
                return _rootSettings ?? (_rootSettings = new GlobalSettings());
            }
        }
        set
        {
            using (_lock.EnterScope())
            {
                _rootSettings = value;
            }
        }
    }

    /// <summary>
    /// DataContractSerializer does not run constructors, so defaults are applied here before values
    /// read from the file overwrite them.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        Defaults();
    }

    /// <summary>
    /// Reads the encrypted properties before any member is written, so their getters encrypt and
    /// clear the plaintext values ahead of the alphabetically earlier plaintext members.
    /// </summary>
    [OnSerializing]
    void OnSerializing(StreamingContext context)
    {
        _ = OAuthAccessTokenEncrypted;
        _ = OAuthRefreshTokenEncrypted;
        _ = ProxyPasswordEncrypted;
    }

    private void Defaults()
    {
        EnableTooltips = true;
        EmailTypeCustom = true;
        AutoReloadLastProject = true;
        ApplyPermissionsColors = true;
        EnableAutoUpdateChecks = true;
        EnableAccountDetailsCache = true;
        EnableAccountStateResolution = true;
        ResolveHistoricalSids = true;
        MaxLogFileEntries = 99999;
        License = new License();
        TrialLicenses = new List<License>();
        EnableNtfsCompression = true;
        EnableWebProxy = false;
        ProxyAddress = string.Empty;
        ProxyDomain = string.Empty;
        ProxyPassword = string.Empty;
        ProxyServerPort = 80;
        ProxyUsername = string.Empty;
        EmailSMTPPort = 25;
        EmailAcceptAllCertificates = false;
        ThreadLimit = 1;
        EnableLowPriorityIoMode = false;
        ShowMajorVersionLicenseConfict = true;
        EnableCrashReporting = true;
        EmailSubject = Strings.CoreEmailStrings.DefaultEmailSubject;
        EmailMessageBody = Strings.CoreEmailStrings.DefaultEmailBody;
        GridPageSize = 100;
        GridPageButtonNumericCount = 10;
        AddDrivesNewProjects = true;
        FlashTaskbarOnCompletion = false;
        LdapQueryTimeoutSeconds = 30;
        // Goes through the clamping setter; 100 already lies inside 10 to 500.
        LdapBatchSize = 100;
        EnableReferralChasing = false;
        EnableRemoteSamResolution = true;
        PermissionMergeMode = PermissionMergeMode.MergeScopesAndRights;
        Language = string.Empty;

        // OAuth
        OAuthProvider = string.Empty;
        OAuthProfileName = string.Empty;
        // Encrypted token fields are not reset here, so deserialized ciphertext replaces only what
        // the file contains.
        OAuthAccessToken = string.Empty;
        OAuthRefreshToken = string.Empty;
        OAuthTokenExpiry = DateTime.MinValue;
    }  

    // General Settings
    [DataMember]
    public bool FlashTaskbarOnCompletion { get; set; }
    [DataMember]
    public int GridPageSize { get; set; }
    [DataMember]
    public int GridPageButtonNumericCount { get; set; }
    [DataMember]
    public bool ShowMajorVersionLicenseConfict { get; set; }
    [DataMember]
    public bool EnableTooltips { get; set; }
    [DataMember]
    public bool AutoReloadLastProject { get; set; }
    [DataMember]
    public bool ApplyPermissionsColors { get; set; }
    [DataMember]
    public bool EnableAutoUpdateChecks { get; set; }
    [DataMember]
    public int MaxLogFileEntries { get; set; }
    [DataMember]
    public License License { get; set; }
    [DataMember]
    public List<License> TrialLicenses { get; set; }
    [DataMember]
    public bool EnableNtfsCompression { get; set; }

    // Context Menu 
    [DataMember]
    public bool ShellContextMenuLoadProject { get; set; }
    [DataMember]
    public string ShellContextMenuProjectPath { get; set; }

    // Telemetry
    [DataMember]
    public bool EnableTelemetry { get; set; }
    [DataMember]
    public bool EnableCrashReporting { get; set; }

    [DataMember]
    public bool AddDrivesNewProjects { get; set; }

    // Email
    [DataMember]
    public bool EmailTypeOffice365 { get; set; }
    [DataMember]
    public bool EmailTypeGmail { get; set; }
    [DataMember]
    public bool EmailTypeCustom { get; set; }
    [DataMember]
    public string EmailFromAddress { get; set; }
    [DataMember]
    public string EmailSMTPServer
    {
        // Gmail is checked first, so it wins if both provider flags are set. The stored host is
        // returned only for other types, and the computed host is what gets serialized.
        get
        {
            if (EmailTypeGmail)
            {
                return "smtp.gmail.com";
            }

            if (EmailTypeOffice365)
            {
                return "smtp-mail.outlook.com";
            }
            
            return field;
        }
        set;
    }
    [DataMember]
    public int EmailSMTPPort
    {
        // For example, with Gmail selected this returns 587 even when the stored port is the
        // default 25.
        get
        {
            if (EmailTypeGmail || EmailTypeOffice365)
            {
                return 587;
            }

            return field;
        }
        set;
    }
    [DataMember]
    public string EmmailSMTPUsername { get; set; }
    [DataMember]
    public string EmailSMTPPassword { get; set; }
    [DataMember]
    public bool EmailEnableSSL
    {
        // SSL is forced on for either provider. The stored flag only decides it for a custom
        // server.
        get => EmailTypeGmail || EmailTypeOffice365 || field;
        set;
    }
    [DataMember]
    public bool EmailAcceptAllCertificates { get; set; }
    [DataMember]
    public string EmailSubject { get; set; }
    [DataMember]
    public string EmailMessageBody { get; set; }

    /// <summary>
    /// For Gmail or Office 365 the server getter never returns empty, so this is true whenever
    /// either flag is set.
    /// </summary>
    public bool IsEmailConfigured => IsOAuthConfigured || !string.IsNullOrEmpty(EmailSMTPServer);

    /// <summary>
    /// Reading OAuthRefreshTokenEncrypted here can encrypt a plaintext refresh token and clear it
    /// as a side effect.
    /// </summary>
    [IgnoreDataMember]
    public bool IsOAuthConfigured =>
        !string.IsNullOrEmpty(OAuthRefreshTokenEncrypted) &&
        (EmailTypeGmail || EmailTypeOffice365);

    // Permissions Performance Optimziations
    [DataMember]
    public bool EnableAccountDetailsCache { get; set; }
    [DataMember]
    public bool EnableAccountStateResolution { get; set; }
    [DataMember]
    public bool ResolveHistoricalSids { get; set; }
    [DataMember]
    public int ThreadLimit { get; set; }
    [DataMember]
    public bool EnableLowPriorityIoMode { get; set; }
    [DataMember]
    public int LdapQueryTimeoutSeconds { get; set; }
    [DataMember]
    public int LdapBatchSize { get => field; set => field = Math.Clamp(value, 10, 500); }
    [DataMember]
    public bool EnableReferralChasing { get; set; }

    /// <summary>
    /// When true, resolve SIDs against trusted domains via remote LDAP queries.
    /// When false, remote domain SIDs are resolved by translating the RID against
    /// the current domain (avoids extra network round-trips to remote DCs).
    /// </summary>
    [DataMember]
    public bool EnableRemoteSamResolution { get; set; }

    [DataMember]
    public PermissionMergeMode PermissionMergeMode { get; set; }

    /// <summary>
    /// UI language code (e.g., "fr-FR", "ja-JP"). Empty string means "use OS language".
    /// On startup, this determines the CultureInfo applied before any UI is loaded.
    /// Changing this setting takes effect after restart.
    /// </summary>
    [DataMember]
    public string Language { get; set; }

    /// <summary>
    /// Zero or negative seconds fall back to 30. For example, 0 gives 30 seconds and 45 gives 45
    /// seconds.
    /// </summary>
    [IgnoreDataMember]
    public TimeSpan LdapQueryTimeout =>
        TimeSpan.FromSeconds(LdapQueryTimeoutSeconds > 0 ? LdapQueryTimeoutSeconds : 30);

#pragma warning restore CS1591

    /// <summary>
    /// Serializes Instance, which first loads or creates it if nothing has been loaded yet.
    /// </summary>
    public static void Save()
    {
        SerializeGlobalSettings();
    }

    public static string GetGlobalSettingsFilePath()
    {
        string commonPath = Path.Combine(PathCommon.GetCommonAppDataFolderPath(true), "UserSettings.xml");

        // Migration: move legacy roaming file to common location if it exists and common location doesn't
        try
        {
            string localPath = Path.Combine(PathCommon.GetAppDataFolderPath(), "UserSettings.xml");
            // Moves the file only when the legacy file exists and the common one does not. An
            // existing common file wins, and the legacy file is left where it is.
            if (PathCommon.GetFileExistsLong(localPath) && !PathCommon.GetFileExistsLong(commonPath))
            {
                PathCommon.GetCommonAppDataFolderPath(true); // ensure parent dir exists
                    // Any failure is swallowed, and the common path is returned whether or not the
                    // move happened.
                    File.Move(localPath, commonPath);
            }
        }
        catch (Exception)
        {
            // Best-effort migration; non-fatal if it fails
        }

        return commonPath;
    }

    private static void SerializeGlobalSettings()
    {
        // With CheckCharacters off, characters that XML disallows are written without throwing.
        // The reader turns the same check off.
        XmlWriterSettings settings = new() { Indent = true, CheckCharacters = false };
        string fileName = GetGlobalSettingsFilePath();

        using (XmlWriter writer = XmlWriter.Create(fileName, settings))
        {
            // Each Instance read takes the lock. The file at the settings path is created or
            // overwritten.
            DataContractSerializer ser = new DataContractSerializer(Instance.GetType());
            ser.WriteObject(writer, Instance);
            writer.Flush();
        }
    }

    private static void DeSerializeGlobalSettings()
    {
        // Receives null for a missing or corrupt file, and Instance then substitutes defaults.
        _rootSettings = TryLoad(GetGlobalSettingsFilePath());
    }

    internal static GlobalSettings TryLoad(string path)
    {
        // A missing file is not an error. Null tells the caller to use defaults.
        if (!PathCommon.GetFileExistsLong(path))
        {
            return null;
        }

        // Only XML and serialization errors are handled here. Other exceptions, such as I/O
        // failures while opening, reach the caller.
        try
        {
            using XmlReader reader = XmlReader.Create(path,
                new XmlReaderSettings { CheckCharacters = false, ValidationType = ValidationType.None });

            DataContractSerializer ser = new(typeof(GlobalSettings));
            // A root object of another type becomes null through the as cast.
            return ser.ReadObject(reader) as GlobalSettings;
        }
        catch (Exception ex) when (ex is XmlException or SerializationException)
        {
            // Settings file is corrupt — back it up and start fresh
            try { File.Move(path, path + ".corrupt", overwrite: true); }
            catch (Exception ex2) when (ex2 is IOException or UnauthorizedAccessException)
            {
                // A failed backup is only logged. Null is still returned, and the corrupt file
                // stays at the path to fail again on the next load.
                System.Diagnostics.Debug.WriteLine($"[GlobalSettings] Failed to back up corrupt settings file: {ex2.Message}");
            }

            // On a successful rename the next load finds no file and starts from defaults. The
            // backup overwrites any earlier one.
            return null;
        }
    }

    [DataMember]
    public string OAuthProvider { get; set; }
    [DataMember]
    public string OAuthProfileName { get; set; }
    [DataMember]
    public DateTime OAuthTokenExpiry { get; set; }
    /// <summary>
    /// Still a data member, but OnSerializing moves any value into the encrypted property and
    /// empties this one first.
    /// </summary>
    [DataMember]
    public string OAuthAccessToken { get; set; }
    [DataMember]
    public string OAuthRefreshToken { get; set; }

    [DataMember]
    public string OAuthAccessTokenEncrypted
    {
        get
        {
            // Encrypts only while the encrypted field is empty. Once ciphertext exists, a newly
            // assigned plaintext token stays as plaintext here.
            if (string.IsNullOrEmpty(field) && !string.IsNullOrEmpty(OAuthAccessToken))
            {
                field = CryptoHelper.EncryptString(OAuthAccessToken);
                OAuthAccessToken = string.Empty;
            }

            return field;
        }
        set;
    }

    [DataMember]
    public string OAuthRefreshTokenEncrypted
    {
        get
        {
            // Same lazy scheme as the access token. The first read with a plaintext value present
            // stores the ciphertext and clears the plaintext.
            if (string.IsNullOrEmpty(field) && !string.IsNullOrEmpty(OAuthRefreshToken))
            {
                field = CryptoHelper.EncryptString(OAuthRefreshToken);
                OAuthRefreshToken = string.Empty;
            }

            return field;
        }
        set;
    }

    // Web Proxy Settings
    [DataMember]
    public bool EnableWebProxy { get; set; }
    /// <summary>
    /// Nullable, unlike the other proxy strings, although Defaults sets it to empty.
    /// </summary>
    [DataMember]
    public string? ProxyAddress { get; set; }
    [DataMember]
    public int ProxyServerPort { get; set; }
    [DataMember]
    public string ProxyDomain { get; set; }
    [DataMember]
    public string ProxyUsername { get; set; }
    [DataMember]
    public string ProxyPassword { get; set; }

    [DataMember]
    public string ProxyPasswordEncrypted
    {
        get
        {
            // Encrypts the proxy password on first read and clears the plaintext. An existing
            // ciphertext is kept even if ProxyPassword is set again.
            if (string.IsNullOrEmpty(field) && !string.IsNullOrEmpty(ProxyPassword))
            {
                field = CryptoHelper.EncryptString(ProxyPassword);
                ProxyPassword = string.Empty; // only encrypted version should be serialized
            }

            return field;
        }
        set;
    }
}
