/*
 * Backs the application settings dialog by editing a private copy of the global settings rather
 * than GlobalSettings.Instance itself. Each bound property reads and writes a field on that copy
 * and raises a change notification only when the value differs, with some numbers clamped and some
 * strings trimmed on the way in. The constructor builds the commands: help links, project file
 * browsing, a test email, and interactive Gmail or Office 365 authorization or disconnection.
 * Failures are wrapped in an Exception carrying a localized message and sent over
 * WeakReferenceMessenger. Saving makes the copy the new singleton, persists it, and restarts the
 * application if the language was changed, otherwise closing the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Strings;
using PermissionsReporter.Strings;
using PermissionsReporter.Core.Localization;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;

namespace Views;

/// <summary>
/// Provides data binding and command handling for the application settings dialog.
/// </summary>
public sealed class ApplicationSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// Working copy that every property below reads and writes. It replaces GlobalSettings.Instance
    /// only in ExecuteSave, so if the dialog closes without saving, the singleton keeps its earlier
    /// values.
    /// </summary>
    private readonly GlobalSettings _settings;
    /// <summary>
    /// Language as it was when the dialog opened. ExecuteSave compares against it to decide whether
    /// a restart is needed.
    /// </summary>
    private readonly string _originalLanguageValue;
    /// <summary>
    /// Snapshot of the language map as key/value pairs for the language list. SelectedLanguage
    /// checks the stored language against the value side of this map.
    /// </summary>
    private readonly IReadOnlyList<KeyValuePair<string, string>> _languageOptions = LanguageProvider.LanguageToCultureMap.ToList();

    public ApplicationSettingsViewModel()
    {
        // Copy first: the language snapshot and all commands below work on this object.
        _settings = GlobalSettings.Instance.DeepCopy();

        //Setup localization
        _originalLanguageValue = _settings.Language;

        // Set commands
        SaveRelayCommand = new RelayCommand<Window>(ExecuteSave);
        // Uses AsyncRelayCommand's default options, unlike the two authorize commands. The command
        // therefore reports it cannot execute while a test send is still running.
        TestEmailCommand = new AsyncRelayCommand(ExecuteTestEmailAsync);
        // The help article key comes from StringLookup.Get rather than from a literal like the
        // troubleshooting command below.
        HelpCommand = new RelayCommand(() => { HelpLauncher.ShowKBArticle(StringLookup.Get(-225815500)); });
        EMailTroubleshootingCommand = new RelayCommand(() => { HelpLauncher.ShowKBArticle("E-Mail-Troubleshooting"); });
        // The path is assigned through ShellContextMenuProjectPath, so it is trimmed and the
        // binding is notified. Nothing changes if the dialog is cancelled (ShowDialog returns
        // false or null) or returns an empty file name.
        BrowseShellContextProjectCommand = new RelayCommand(() =>
        {
            var fileDialog = new OpenFileDialog
                             {
                                 DefaultExt = ".epp", Filter = GlobalStrings.ProjectFileFilter
                             };

            var result = fileDialog.ShowDialog();

            if (result == true && !string.IsNullOrEmpty(fileDialog.FileName))
            {
                ShellContextMenuProjectPath = fileDialog.FileName;
            }
        });

        // IsAuthorizing stays true for the whole interactive flow. With AllowConcurrentExecutions
        // the command can start again while a run is active, and the first run to finish clears
        // the flag.
        AuthorizeGmailCommand = new AsyncRelayCommand(
            async ct =>
            {
                IsAuthorizing = true;
                // Local ten-minute limit on the browser flow, separate from the command's own
                // cancellation token.
                using var authCts = new CancellationTokenSource(TimeSpan.FromMinutes(10));
                // The linked token is cancelled when either the command's token or the ten-minute
                // timer fires. The catch filter below checks this same token.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, authCts.Token);

                try
                {
                    var handler = new GmailOAuthProvider(_settings);
                    await handler.AuthorizeInteractiveAsync(linkedCts.Token);
                    // The provider was built with _settings and the success text reads
                    // _settings.OAuthProfileName. These notifications make the bindings reread the
                    // profile name and the authorized state from the copy.
                    OnPropertyChanged(nameof(OAuthProfileName));
                    OnPropertyChanged(nameof(IsOAuthAuthorized));
                    // If no DialogService is registered, GetService returns null and the success
                    // message is skipped without error.
                    ServiceHost.GetCurrent().GetServiceProvider().GetService<DialogService>()?.ShowSuccess(
                        string.Format(
                            PermissionsReporter.Strings.DialogStrings.OAuthAuthorizeSuccess,
                            _settings.OAuthProfileName),
                        null);
                }
                catch (Exception) when (linkedCts.IsCancellationRequested)
                {
                    // User cancelled or 10-minute timeout elapsed — no error to surface.
                }
                catch (Exception ex)
                {
                    // Any failure while the linked token is not cancelled is wrapped with a
                    // localized Gmail message and sent to whatever recipient is registered for
                    // Exception messages. When the token is cancelled, the filter above swallows
                    // the exception instead.
                    WeakReferenceMessenger.Default.Send(new Exception(DialogStrings.GmailAuthError, ex));
                }
                finally
                {
                    // Runs on success, cancellation and error alike, so the in-progress flag is
                    // always cleared.
                    IsAuthorizing = false;
                }
            },
            options: AsyncRelayCommandOptions.AllowConcurrentExecutions);

        // Same flow as the Gmail command: shared flag, ten-minute linked token and cancellation
        // filter. Only the provider type and the error text differ.
        AuthorizeOffice365Command = new AsyncRelayCommand(
            async ct =>
            {
                IsAuthorizing = true;
                using var authCts = new CancellationTokenSource(TimeSpan.FromMinutes(10));
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, authCts.Token);

                try
                {
                    var handler = new Office365OAuthProvider(_settings);
                    await handler.AuthorizeInteractiveAsync(linkedCts.Token);
                    OnPropertyChanged(nameof(OAuthProfileName));
                    OnPropertyChanged(nameof(IsOAuthAuthorized));
                    ServiceHost.GetCurrent().GetServiceProvider().GetService<DialogService>()?.ShowSuccess(
                        string.Format(
                            PermissionsReporter.Strings.DialogStrings.OAuthAuthorizeSuccess,
                            _settings.OAuthProfileName),
                        null);
                }
                catch (Exception) when (linkedCts.IsCancellationRequested)
                {
                    // User cancelled or 10-minute timeout elapsed — no error to surface.
                }
                catch (Exception ex)
                {
                    // Office 365 failures use their own localized message from
                    // EmailDeliveryStrings.
                    WeakReferenceMessenger.Default.Send(new Exception(EmailDeliveryStrings.O365AuthGenericError, ex));
                }
                finally
                {
                    IsAuthorizing = false;
                }
            },
            options: AsyncRelayCommandOptions.AllowConcurrentExecutions);

        // The provider is chosen from _settings.OAuthProvider. Only the Office 365 constant
        // selects Office365OAuthProvider; any other value, including an unset one, falls to Gmail.
        DisconnectOAuthCommand = new RelayCommand(() =>
        {
            IOAuthProvider handler = _settings.OAuthProvider switch
            {
                SettingsConstants.OAuthProviderOffice365 => new Office365OAuthProvider(_settings),
                _ => new GmailOAuthProvider(_settings)
            };

            handler.Disconnect();
            // Disconnect acts on _settings, so both dependent properties are re-announced, in the
            // same way as after authorization.
            OnPropertyChanged(nameof(OAuthProfileName));
            OnPropertyChanged(nameof(IsOAuthAuthorized));
        });
        ResetSubjectBodyDefaultsCommand = new RelayCommand(() =>
        {
            // Assigned through the properties, so the defaults are trimmed and change
            // notifications are raised like a user edit.
            EmailSubject = CoreEmailStrings.DefaultEmailSubject;
            EmailMessageBody = CoreEmailStrings.DefaultEmailBody;
        });
    }

    #region User Interface Properties

    public IReadOnlyList<KeyValuePair<string, string>> LanguageOptions => _languageOptions;

    public string SelectedLanguage
    {
        // If the stored language is not one of the map's values, the getter shows the best
        // matching culture instead. It does not write that fallback into _settings.
        get => LanguageProvider.LanguageToCultureMap.ContainsValue(_settings.Language)
            ? _settings.Language
            : LanguageProvider.FindBestMatchingCulture();
        set
        {
            // Comparison ignores case: stored "en-US" and incoming "EN-us" count as equal, and
            // nothing is stored or raised.
            if (!string.Equals(_settings.Language, value, StringComparison.OrdinalIgnoreCase))
            {
                _settings.Language = value;
                OnPropertyChanged(nameof(SelectedLanguage));
            }
        }
    }

    public int PermissionMergeMode
    {
        // Stored as an enum but exposed as int. The setter casts the incoming int back to the enum
        // before comparing.
        get => (int)_settings.PermissionMergeMode;
        set
        {
            PermissionMergeMode newValue = (PermissionMergeMode)value;

            if (_settings.PermissionMergeMode != newValue)
            {
                _settings.PermissionMergeMode = newValue;
                OnPropertyChanged(nameof(PermissionMergeMode));
            }
        }
    }

    public bool FlashTaskbarOnCompletion
    {
        get => _settings.FlashTaskbarOnCompletion;
        set
        {
            if (_settings.FlashTaskbarOnCompletion != value)
            {
                _settings.FlashTaskbarOnCompletion = value;
                OnPropertyChanged(nameof(FlashTaskbarOnCompletion));
            }
        }
    }

    public int GridPageSize
    {
        get => _settings.GridPageSize;
        set
        {
            // The check uses the raw value but the stored value is clamped. For example, 0 stores
            // 1 and 12000 stores 9999, with a notification either way so the view shows the
            // clamped number.
            if (_settings.GridPageSize != value)
            {
                // Clamp to valid range
                _settings.GridPageSize = Math.Clamp(value, 1, 9999);
                OnPropertyChanged(nameof(GridPageSize));
            }
        }
    }
    public int GridPageButtonNumericCount
    {
        get => _settings.GridPageButtonNumericCount;
        set
        {
            if (_settings.GridPageButtonNumericCount != value)
            {
                // Limited to 1 through 99. For example, 150 becomes 99.
                _settings.GridPageButtonNumericCount = Math.Clamp(value, 1, 99);
                OnPropertyChanged(nameof(GridPageButtonNumericCount));
            }
        }
    }

    public bool EnableTooltips
    {
        get => _settings.EnableTooltips;
        set
        {
            if (_settings.EnableTooltips != value)
            {
                _settings.EnableTooltips = value;
                OnPropertyChanged(nameof(EnableTooltips));
            }
        }
    }

    public bool EnableReferralChasing
    {
        get => _settings.EnableReferralChasing;
        set
        {
            if (_settings.EnableReferralChasing != value)
            {
                _settings.EnableReferralChasing = value;
                OnPropertyChanged(nameof(EnableReferralChasing));
            }
        }
    }

    public bool EnableRemoteSamResolution
    {
        get => _settings.EnableRemoteSamResolution;
        set
        {
            if (_settings.EnableRemoteSamResolution != value)
            {
                _settings.EnableRemoteSamResolution = value;
                OnPropertyChanged(nameof(EnableRemoteSamResolution));
            }
        }
    }

    public int LdapQueryTimeoutSeconds
    {
        get => _settings.LdapQueryTimeoutSeconds;
        set
        {
            if (_settings.LdapQueryTimeoutSeconds != value)
            {
                // Unlike the clamped numeric properties, this one stores any integer as given.
                _settings.LdapQueryTimeoutSeconds = value;
                OnPropertyChanged(nameof(LdapQueryTimeoutSeconds));
            }
        }
    }

    public bool AutoReloadLastProject
    {
        get => _settings.AutoReloadLastProject;
        set
        {
            if (_settings.AutoReloadLastProject != value)
            {
                _settings.AutoReloadLastProject = value;
                OnPropertyChanged(nameof(AutoReloadLastProject));
            }
        }
    }

    public bool AddDrivesNewProjects
    {
        get => _settings.AddDrivesNewProjects;
        set
        {
            if (_settings.AddDrivesNewProjects != value)
            {
                _settings.AddDrivesNewProjects = value;
                OnPropertyChanged(nameof(AddDrivesNewProjects));
            }
        }
    }

    public bool ApplyPermissionsColors
    {
        get => _settings.ApplyPermissionsColors;
        set
        {
            if (_settings.ApplyPermissionsColors != value)
            {
                _settings.ApplyPermissionsColors = value;
                OnPropertyChanged(nameof(ApplyPermissionsColors));
            }
        }
    }

    public bool EnableAutoUpdateChecks
    {
        get => _settings.EnableAutoUpdateChecks;
        set
        {
            if (_settings.EnableAutoUpdateChecks != value)
            {
                _settings.EnableAutoUpdateChecks = value;
                OnPropertyChanged(nameof(EnableAutoUpdateChecks));
            }
        }
    }

    public bool EnableNtfsCompression
    {
        get => _settings.EnableNtfsCompression;
        set
        {
            if (_settings.EnableNtfsCompression != value)
            {
                _settings.EnableNtfsCompression = value;
                OnPropertyChanged(nameof(EnableNtfsCompression));
            }
        }
    }

    public int MaxLogFileEntries
    {
        get => _settings.MaxLogFileEntries;
        set
        {
            if (_settings.MaxLogFileEntries != value)
            {
                // Kept between 1 and 99999. For example, 0 becomes 1 and 200000 becomes 99999.
                _settings.MaxLogFileEntries = Math.Clamp(value, 1, 99999);
                OnPropertyChanged(nameof(MaxLogFileEntries));
            }
        }
    }

    public bool EnableCrashReporting
    {
        get => _settings.EnableCrashReporting;
        set
        {
            if (_settings.EnableCrashReporting != value)
            {
                _settings.EnableCrashReporting = value;
                OnPropertyChanged(nameof(EnableCrashReporting));
            }
        }
    }

    /// <summary>
    /// Asks for input first; if the input dialog is cancelled (false or null), it returns before
    /// the busy flag is set. The text entered in the dialog is passed to OAuthHelper.TestNotify
    /// together with the working copy, so the test uses unsaved settings.
    /// </summary>
    private async Task ExecuteTestEmailAsync()
    {
        var dialog = new TextInputDialog
            {
                Owner = Application.Current.MainWindow
            };

        if (!(dialog.ShowDialog() ?? false))
        {
            return;
        }

        IsSendingTestEmail = true;

        try
        {
            // Task.Run keeps the send off the UI thread. The success message and the finally block
            // resume after the send finishes.
            await Task.Run(() => OAuthHelper.TestNotify(_settings, dialog.FilterText));

            ServiceHost.GetCurrent().GetServiceProvider().GetService<DialogService>()?.ShowSuccess(DialogStrings.EmailTestSuccess, null);
        }
        catch (Exception ex)
        {
            // Send failures are wrapped with a localized test-email message and sent over the
            // messenger rather than rethrown.
            WeakReferenceMessenger.Default.Send(new Exception(DialogStrings.EmailTestError, ex));
        }
        finally
        {
            IsSendingTestEmail = false;
        }
    }

    /// <summary>
    /// Backing field for the busy state shown while a test email is being sent.
    /// </summary>
    private bool _isSendingTestEmail;
    public bool IsSendingTestEmail
    {
        get => _isSendingTestEmail;
        set
        {
            if (_isSendingTestEmail != value)
            {
                _isSendingTestEmail = value;
                OnPropertyChanged(nameof(IsSendingTestEmail));
            }
        }
    }

    /// <summary>
    /// Called by each email type setter. It re-announces the server, port, SSL and OAuth properties
    /// so views bound to them refresh when the email type changes.
    /// </summary>
    private void NotifyEmailTypePropertiesChanged()
    {
        OnPropertyChanged(nameof(NotifySMTPServer));
        OnPropertyChanged(nameof(NotifySMTPPort));
        OnPropertyChanged(nameof(NotifyEnableSSL));
        OnPropertyChanged(nameof(IsOAuthMode));
        OnPropertyChanged(nameof(OAuthProfileName));
        OnPropertyChanged(nameof(IsOAuthAuthorized));
    }

    /// <summary>
    /// Each of the three email type setters changes only its own flag. IsOAuthMode reads the Gmail
    /// and Office 365 flags together.
    /// </summary>
    public bool NotifyEmailOffice365
    {
        get => _settings.EmailTypeOffice365;
        set
        {
            if (_settings.EmailTypeOffice365 != value)
            {
                _settings.EmailTypeOffice365 = value;
                OnPropertyChanged(nameof(NotifyEmailOffice365));
                // The own-property notification comes first, then the shared refresh of the
                // dependent properties.
                NotifyEmailTypePropertiesChanged();
            }
        }
    }

    public bool NotifyEmailTypeGmail
    {
        get => _settings.EmailTypeGmail;
        set
        {
            if (_settings.EmailTypeGmail != value)
            {
                _settings.EmailTypeGmail = value;
                OnPropertyChanged(nameof(NotifyEmailTypeGmail));
                NotifyEmailTypePropertiesChanged();
            }
        }
    }

    public bool NotifyEmailTypeCustom
    {
        get => _settings.EmailTypeCustom;
        set
        {
            if (_settings.EmailTypeCustom != value)
            {
                _settings.EmailTypeCustom = value;
                OnPropertyChanged(nameof(NotifyEmailTypeCustom));
                // The custom type still triggers the full refresh, because IsOAuthMode may change
                // when it is toggled.
                NotifyEmailTypePropertiesChanged();

            }
        }
    }

    /// <summary>True when an OAuth provider (Gmail or Office 365) is selected as the email type.</summary>
    public bool IsOAuthMode => _settings.EmailTypeGmail || _settings.EmailTypeOffice365;

    /// <summary>Email address of the currently authorized OAuth account; source of truth is _settings.</summary>
    public string OAuthProfileName
    {
        get => _settings.OAuthProfileName;
        set
        {
            if (_settings.OAuthProfileName != value)
            {
                // The name and IsOAuthAuthorized are re-announced together, because the authorized
                // state reads this same field.
                _settings.OAuthProfileName = value;
                OnPropertyChanged(nameof(OAuthProfileName));
                OnPropertyChanged(nameof(IsOAuthAuthorized));
            }
        }
    }

    /// <summary>True when an OAuth profile has been authorized (email address present).</summary>
    public bool IsOAuthAuthorized =>
        !string.IsNullOrEmpty(_settings.OAuthProfileName) &&
        !string.IsNullOrEmpty(_settings.OAuthRefreshTokenEncrypted);

    /// <summary>
    /// Shared by both authorize commands; set at the start of each run and cleared in its finally
    /// block.
    /// </summary>
    private bool _isAuthorizing;

    /// <summary>True while an interactive OAuth browser flow is in progress.</summary>
    public bool IsAuthorizing
    {
        get => _isAuthorizing;
        set
        {
            if (_isAuthorizing != value)
            {
                _isAuthorizing = value;
                OnPropertyChanged(nameof(IsAuthorizing));
            }
        }
    }

    public bool ShellContextMenuLoadProject
    {
        get => _settings.ShellContextMenuLoadProject;
        set
        {
            if (_settings.ShellContextMenuLoadProject != value)
            {
                _settings.ShellContextMenuLoadProject = value;
                OnPropertyChanged(nameof(ShellContextMenuLoadProject));
            }
        }
    }

    public string ShellContextMenuProjectPath
    {
        get => _settings.ShellContextMenuProjectPath;
        set
        {
            if (_settings.ShellContextMenuProjectPath != value)
            {
                // The comparison uses the untrimmed value. For example, " a " against a stored "a"
                // counts as a change, stores "a" again and raises a notification.
                _settings.ShellContextMenuProjectPath = value.Trim();
                OnPropertyChanged(nameof(ShellContextMenuProjectPath));
            }
        }
    }
    public string NotifyFromAddress
    {
        get => _settings.EmailFromAddress;
        set
        {
            if (_settings.EmailFromAddress != value)
            {
                // Trimmed before storing, like the other text fields in this dialog except the
                // SMTP password.
                _settings.EmailFromAddress = value.Trim();
                OnPropertyChanged(nameof(NotifyFromAddress));
            }
        }
    }

    public string NotifySMTPServer
    {
        get => _settings.EmailSMTPServer;
        set
        {
            if (_settings.EmailSMTPServer != value)
            {
                _settings.EmailSMTPServer = value.Trim();
                OnPropertyChanged(nameof(NotifySMTPServer));
            }
        }
    }

    public int NotifySMTPPort
    {
        get => _settings.EmailSMTPPort;
        set
        {
            if (_settings.EmailSMTPPort != value)
            {
                // Limited to the TCP port range. For example, 0 becomes 1 and 70000 becomes 65535.
                _settings.EmailSMTPPort = Math.Clamp(value, 1, 65535);
                OnPropertyChanged(nameof(NotifySMTPPort));
            }
        }
    }

    public string NotifySMTPUsername
    {
        // Maps to the settings field EmmailSMTPUsername, spelled exactly as in GlobalSettings.
        get => _settings.EmmailSMTPUsername;
        set
        {
            if (_settings.EmmailSMTPUsername != value)
            {
                _settings.EmmailSMTPUsername = value.Trim();
                OnPropertyChanged(nameof(NotifySMTPUsername));
            }
        }
    }

    public string NotifySMTPPassword
    {
        // The settings hold only the encrypted form. Each read decrypts with CryptoHelper, and
        // each write encrypts the given text untrimmed and always raises a notification, with no
        // equality check.
        get => CryptoHelper.DecryptString(_settings.EmailSMTPPassword);
        set
        {
            _settings.EmailSMTPPassword = CryptoHelper.EncryptString(value);
            OnPropertyChanged(nameof(NotifySMTPPassword));
        }
    }

    public bool NotifyEnableSSL
    {
        get => _settings.EmailEnableSSL;
        set
        {
            if (_settings.EmailEnableSSL != value)
            {
                _settings.EmailEnableSSL = value;
                OnPropertyChanged(nameof(NotifyEnableSSL));
            }
        }
    }

    public string EmailSubject
    {
        get => _settings.EmailSubject;
        set
        {
            if (_settings.EmailSubject != value)
            {
                _settings.EmailSubject = value.Trim();
                OnPropertyChanged(nameof(EmailSubject));
            }
        }
    }

    public string EmailMessageBody
    {
        get => _settings.EmailMessageBody;
        set
        {
            if (_settings.EmailMessageBody != value)
            {
                _settings.EmailMessageBody = value.Trim();
                OnPropertyChanged(nameof(EmailMessageBody));
            }
        }
    }

    public bool ResolveHistoricalSids
    {
        get => _settings.ResolveHistoricalSids;
        set
        {
            if (_settings.ResolveHistoricalSids != value)
            {
                _settings.ResolveHistoricalSids = value;
                OnPropertyChanged(nameof(ResolveHistoricalSids));
            }
        }
    }

    public bool EnableAccountDetailsCache
    {
        get => _settings.EnableAccountDetailsCache;
        set
        {
            if (_settings.EnableAccountDetailsCache != value)
            {
                _settings.EnableAccountDetailsCache = value;
                OnPropertyChanged(nameof(EnableAccountDetailsCache));
            }
        }
    }
    public bool EnableAccountStateResolution
    {
        get => _settings.EnableAccountStateResolution;
        set
        {
            if (_settings.EnableAccountStateResolution != value)
            {
                _settings.EnableAccountStateResolution = value;
                OnPropertyChanged(nameof(EnableAccountStateResolution));
            }
        }
    }

    public int ThreadLimit
    {
        get => _settings.ThreadLimit;
        set
        {
            if (_settings.ThreadLimit != value)
            {
                _settings.ThreadLimit = value;
                OnPropertyChanged(nameof(ThreadLimit));
            }
        }
    }
    public bool EnableLowPriorityIoMode
    {
        get => _settings.EnableLowPriorityIoMode;
        set
        {
            if (_settings.EnableLowPriorityIoMode != value)
            {
                _settings.EnableLowPriorityIoMode = value;
                OnPropertyChanged(nameof(EnableLowPriorityIoMode));
            }
        }
    }

    public bool EnableWebProxy
    {
        get => _settings.EnableWebProxy;
        set
        {
            if (_settings.EnableWebProxy != value)
            {
                // Switching the proxy on or off also re-announces every proxy field, so controls
                // bound to them refresh at once.
                _settings.EnableWebProxy = value;
                OnPropertyChanged(nameof(EnableWebProxy));
                OnPropertyChanged(nameof(ProxyAddress));
                OnPropertyChanged(nameof(ProxyServerPort));
                OnPropertyChanged(nameof(ProxyDomain));
                OnPropertyChanged(nameof(ProxyUsername));
                OnPropertyChanged(nameof(ProxyPassword));
            }
        }
    }

    public string ProxyAddress
    {
        get => _settings.ProxyAddress;
        set
        {
            if (_settings.ProxyAddress != value)
            {
                _settings.ProxyAddress = value.Trim();
                OnPropertyChanged(nameof(ProxyAddress));
            }
        }
    }

    public int ProxyServerPort
    {
        get => _settings.ProxyServerPort;
        set
        {
            if (_settings.ProxyServerPort != value)
            {
                // Same range as the SMTP port. For example, 99999 becomes 65535.
                _settings.ProxyServerPort = Math.Clamp(value, 1, 65535);
                OnPropertyChanged(nameof(ProxyServerPort));
            }
        }
    }

    public string ProxyDomain
    {
        get => _settings.ProxyDomain;
        set
        {
            if (_settings.ProxyDomain != value)
            {
                _settings.ProxyDomain = value.Trim();
                OnPropertyChanged(nameof(ProxyDomain));
            }
        }
    }

    public string ProxyUsername
    {
        get => _settings.ProxyUsername;
        set
        {
            if (_settings.ProxyUsername != value)
            {
                _settings.ProxyUsername = value.Trim();
                OnPropertyChanged(nameof(ProxyUsername));
            }
        }
    }

    // Encrypted/Decrypted via Crypto Helper
    public string ProxyPassword
    {
        // Read through CryptoHelper.DecryptString. The setter trims the text before encrypting it,
        // unlike the SMTP password, and always notifies.
        get => CryptoHelper.DecryptString(_settings.ProxyPasswordEncrypted);
        set
        {
            _settings.ProxyPasswordEncrypted = CryptoHelper.EncryptString(value.Trim());
            OnPropertyChanged(nameof(ProxyPassword));
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Every command is assigned in the constructor; the setters allow replacement from outside.
    /// </summary>
    public RelayCommand<Window>? SaveRelayCommand { get; set; }
    public AsyncRelayCommand? TestEmailCommand { get; set; }
    public RelayCommand? ResetSubjectBodyDefaultsCommand { get; set; }
    public RelayCommand? HelpCommand { get; set; }
    public RelayCommand? BrowseShellContextProjectCommand { get; set; }
    public RelayCommand? EMailTroubleshootingCommand { get; set; }
    public AsyncRelayCommand? AuthorizeGmailCommand { get; set; }
    public AsyncRelayCommand? AuthorizeOffice365Command { get; set; }
    public RelayCommand? DisconnectOAuthCommand { get; set; }
    /// <summary>
    /// Order matters here: the license is copied in, the language change is measured, the copy
    /// becomes the singleton, and only then is it saved, so the saved state is the edited copy.
    /// </summary>
    private void ExecuteSave(Window? window)
    {
        // Preserve license: this dialog doesn't edit this field, so take
        // whatever is currently in the singleton instead of the copy's snapshot.
        _settings.License = GlobalSettings.Instance.License;

        // Case-insensitive, like the SelectedLanguage setter. For example, a change from "en-US"
        // to "EN-us" does not trigger a restart.
        bool languageChanged = !string.Equals(
            _settings.Language,
            _originalLanguageValue,
            StringComparison.OrdinalIgnoreCase);

        // Commit the settings back into the singleton
        GlobalSettings.Instance = _settings;

        try
        {
            // GlobalSettings.Save persists the new singleton. Any exception is forwarded as-is
            // over the messenger, and the method continues either way.
            GlobalSettings.Save();
        }
        catch (Exception ex)
        {
            // Considering the persistence concerns of the GlobalSettings class,
            // we want to catch and handle any exceptions that may occur during the save process
            // to prevent the application from crashing.

            WeakReferenceMessenger.Default.Send(ex);
        }


        // If the language was changed, inform the user that a restart is required
        // This is necessary because the new language won't be loaded until the app is restarted
        if (languageChanged)
        {
            // The user is told a restart is required, then RestartApp is called. The return that
            // follows means DialogResult is not set on this path.
            ErrorFallback.ShowInformation(LiveResources.RestartRequired, window);

            ServiceHost.GetCurrent().RestartApp();
            return;
        }

        // Explicitly set the DialogResult to true
        // This is important for the caller who is waiting on ShowDialog to return a value
        if (window != null)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and the caller's
            // ShowDialog returns true.
            window.DialogResult = true;
        }
    }

    #endregion
}
