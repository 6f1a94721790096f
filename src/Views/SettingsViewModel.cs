/*
 * Backs the settings dialog by editing a deep copy of the global settings rather than the live
 * instance, so the dialog can be abandoned without touching the running application. Each bound
 * property reads and writes one field of that copy, trims or clamps some inputs, and usually
 * raises a change notification only when the incoming value differs. Saving swaps the copy in as
 * the global instance, persists it, and then either closes the dialog or, if the UI language
 * changed, restarts the application. The email commands test delivery and run OAuth authorization
 * against the unsaved copy, and report failures by sending the exception through the
 * weak-reference messenger instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Globals;
using PermissionsReporter.Core.Localization;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Strings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;

namespace Views
{
	/// <summary> View model for the Settings dialog. </summary>
	public sealed class SettingsViewModel : ViewModelBase
	{
		/// <summary> CTOR </summary>
		public SettingsViewModel ()
		{
			// initialize as a copy of the current settings so that we can cancel and revert back if desired
			_nativeSettings = GlobalSettings.Instance.DeepCopy ();
			// Captured once here so that saving can tell whether the user changed the language
			// during this dialog session, since the copy's value is overwritten as they edit.
			_originalLanguage = _nativeSettings.Language;

			// The save command takes the owning window as its parameter so it can set the dialog
			// result or parent the restart notice.
			SaveRelayCommand = new RelayCommand<Window> (cmdNetSave);
			TestEmailCommand = new AsyncRelayCommand (cmdNetTestEmailAsync);
			HelpCommand = new RelayCommand (() => HelpLauncher.OpenHelpLink (ResourceStringLoader.GetString (401201057)));
			EMailTroubleshootingCommand = new RelayCommand (() => HelpLauncher.OpenHelpLink (GlobalStrings.HOME_PAGE + "resources/support/utilities/email_troubleshooting.php"));
			BrowseShellContextProjectCommand = new RelayCommand (BrowseProjectFile);
			// Concurrent execution keeps the authorize commands enabled while one is running; both
			// Gmail and Office 365 authorization share the single IsAuthorizing flag.
			AuthorizeGmailCommand = new AsyncRelayCommand (AuthorizeGmailAsync, AsyncRelayCommandOptions.AllowConcurrentExecutions);
			AuthorizeOffice365Command = new AsyncRelayCommand (AuthorizeOffice365Async, AsyncRelayCommandOptions.AllowConcurrentExecutions);
			DisconnectOAuthCommand = new RelayCommand (OnDisconnectOAuth);
			ResetSubjectBodyDefaultsCommand = new RelayCommand (OnResetSubjectBodyDefaults);
		}

		/// <summary>
		/// Working copy that every property below edits; it only becomes the global instance in
		/// cmdNetSave.
		/// </summary>
		private readonly GlobalSettings _nativeSettings;
		private readonly string _originalLanguage;
		/// <summary>
		/// Backing fields for transient UI state that is never written to the settings.
		/// </summary>
		private bool _isSendingTestEmail;
		private bool _isAuthorizing;

		/* ---------------------------------------------------- */

		#region Command Handlers

		/// <summary> For the SAVECHANGES button. </summary>
		private void cmdNetSave (Window? e)
		{
			// apply the updated options as new values
			_nativeSettings.License = GlobalSettings.Instance.License;
			// Compared case-insensitively, so switching "en-US" to "en-us" is not treated as a
			// change and does not trigger a restart.
			bool languageChanged = !string.Equals (_nativeSettings.Language, _originalLanguage, StringComparison.OrdinalIgnoreCase);
			// From here the copy is the live settings object; later edits through this view model
			// would write straight into the global instance.
			GlobalSettings.Instance = _nativeSettings;

			// save settings to disk
			try
			{
				// Persists whatever GlobalSettings.Instance now holds, which is the copy just
				// assigned above.
				GlobalSettings.Save ();
			}
			catch (System.Exception ex)
			{
				// A failed write is reported through the messenger, but the in-memory swap stays
				// in effect and the method carries on to close or restart.
				WeakReferenceMessenger.Default.Send (ex);
			}

			if (languageChanged)
			{
				// The notice is parented to the dialog window when one was passed, and the restart
				// follows immediately after it is dismissed.
				DialogService.ShowInfo (DialogStrings.LanguageChangedRestart, e);
				AppHost.GetInstance ().Restart ();
				// Returns without setting DialogResult, because the restart takes over from here.
				return;
			}

			// close the dialog
			if (e is not null)
				e.DialogResult = true;
		}

		/// <summary> Resets subject and body fields to their defaults. </summary>
		private void OnResetSubjectBodyDefaults ()
		{
			// set for our UI
			EmailSubject = CoreEmailStrings.DefaultEmailSubject;
			// Goes through the property setters, so the defaults are trimmed and the bound fields
			// are notified.
			EmailMessageBody = CoreEmailStrings.DefaultEmailBody;
		}

		public RelayCommand<Window> SaveRelayCommand
		{
			set;
			get; 
		}

		public AsyncRelayCommand TestEmailCommand
		{
			get; set;
		}

		public RelayCommand ResetSubjectBodyDefaultsCommand { get; set; }

		public RelayCommand HelpCommand { get; set; }

		public RelayCommand BrowseShellContextProjectCommand { get; set; }

		public RelayCommand EMailTroubleshootingCommand
		{
			get; set;
		}

		public AsyncRelayCommand AuthorizeGmailCommand
		{
			get; set;
		}

		public AsyncRelayCommand AuthorizeOffice365Command
		{
			get; set;
		}

		public RelayCommand DisconnectOAuthCommand { get; set; }

		#endregion Command Handlers

		/* ---------------------------------------------------- */

		#region General Tab Properties

		/// <summary> All supported UI languages as (native title, culture code). Title is shown in native language; value persists to settings. </summary>
		public IReadOnlyList<KeyValuePair<string, string>> LanguageOptions { get; } = LanguageProvider.LanguageToCultureMap.ToList ();

		/// <summary> Gets or sets the current culture code for the UI language. Matches an entry in LanguageOptions by value. </summary>
		public string SelectedLanguage
		{
			// A stored code that is not one of the map's values falls back to the best matching
			// culture for display only; the copy keeps the old value until the user picks an
			// entry.
			get
			{
				if (!LanguageProvider.LanguageToCultureMap.ContainsValue (_nativeSettings.Language))
					return LanguageProvider.FindBestMatchingCulture ();
				return _nativeSettings.Language;
			}
			set
			{
				// Case-insensitive, matching the comparison used when saving, so a case-only
				// difference neither updates the copy nor raises a notification.
				if (!string.Equals (_nativeSettings.Language, value, StringComparison.OrdinalIgnoreCase))
				{
					_nativeSettings.Language = value;
					OnPropertyChanged (nameof (SelectedLanguage));
				}
			}
		}

		/// <summary> Property that holds the current PermissionMergeMode </summary>
		public int PermissionMergeMode
		{
			set
			{
				// The int from the UI is cast straight to the enum with no range check, so any
				// integer is stored as-is.
				var mode = (PermissionsReporter.Core.Settings.PermissionMergeMode)value;
				if (_nativeSettings.PermissionMergeMode != mode)
				{
					_nativeSettings.PermissionMergeMode = mode;
					OnPropertyChanged (nameof (PermissionMergeMode));
				}
			}
			get { return (int)_nativeSettings.PermissionMergeMode; }
		}

		/// <summary> Property that is tied to the FLASH TASKBAR ON COMPLETION flag. </summary>
		public bool FlashTaskbarOnCompletion
		{
			set
			{
				if (_nativeSettings.FlashTaskbarOnCompletion != value)
				{
					_nativeSettings.FlashTaskbarOnCompletion = value;
					OnPropertyChanged (nameof (FlashTaskbarOnCompletion));
				}
			}
			get { return _nativeSettings.FlashTaskbarOnCompletion; }
		}

		/// <summary> Property that is tied to the DATAGRID MAX PAGE SIZE setting. </summary>
		public int GridPageSize
		{
			set
			{
				// The raw value is compared before clamping, so an out-of-range entry still raises
				// a notification and the UI re-reads the clamped number; for example, 20000 is
				// stored as 9999 and 0 as 1.
				if (_nativeSettings.GridPageSize != value)
				{
					_nativeSettings.GridPageSize = Math.Clamp (value, 1, 9999);
					OnPropertyChanged (nameof (GridPageSize));
				}
			}
			get { return _nativeSettings.GridPageSize; }
		}

		/// <summary> Property that is tied to the GRID PAGE CONTROL NUMERIC BUTTON COUNT setting. </summary>
		public int GridPageButtonNumericCount
		{
			set
			{
				if (_nativeSettings.GridPageButtonNumericCount != value)
				{
					// Clamped to 1..99; entering 150 stores 99.
					_nativeSettings.GridPageButtonNumericCount = Math.Clamp (value, 1, 99);
					OnPropertyChanged (nameof (GridPageButtonNumericCount));
				}
			}
			get { return _nativeSettings.GridPageButtonNumericCount; }
		}

		/// <summary> Shell context menu "Load project" toggle. </summary>
		public bool ShellContextMenuLoadProject
		{
			set
			{
				if (_nativeSettings.ShellContextMenuLoadProject != value)
				{
					_nativeSettings.ShellContextMenuLoadProject = value;
					OnPropertyChanged (nameof (ShellContextMenuLoadProject));
				}
			}
			get { return _nativeSettings.ShellContextMenuLoadProject; }
		}

		/// <summary> Path to a project file to load when the shell context menu is used. </summary>
		public string ShellContextMenuProjectPath
		{
			set
			{
				// The comparison uses the untrimmed input, so " C:\a.prj " against a stored
				// "C:\a.prj" still writes the trimmed value and raises a notification.
				if (_nativeSettings.ShellContextMenuProjectPath != value)
				{
					_nativeSettings.ShellContextMenuProjectPath = value.Trim ();
					OnPropertyChanged (nameof (ShellContextMenuProjectPath));
				}
			}
			get { return _nativeSettings.ShellContextMenuProjectPath; }
		}

		/// <summary> Command to browse for a project file for shell context menu. </summary>
		public void BrowseProjectFile ()
		{
			// The dialog is filtered to project files using the project extension as the default.
			var ofd = new OpenFileDialog
			{
				DefaultExt = CoreProjectStrings.FILE_EXTENSION,
				Filter = GlobalStrings.ProjectFileFilter
			};
			// Only a confirmed choice with a non-empty path is applied, and it goes through the
			// property setter so it is trimmed and notified.
			if (ofd.ShowDialog () == true && !string.IsNullOrEmpty (ofd.FileName))
				ShellContextMenuProjectPath = ofd.FileName;
		}

		#endregion General Tab Properties

		/* ---------------------------------------------------- */

		#region Miscellaneous Tab Properties

		public bool EnableTooltips
		{
			set
			{
				if (_nativeSettings.EnableTooltips != value)
				{
					_nativeSettings.EnableTooltips = value;
					OnPropertyChanged (nameof (EnableTooltips));
				}
			}
			get { return _nativeSettings.EnableTooltips; }
		}

		public bool EnableReferralChasing
		{
			set
			{
				if (_nativeSettings.EnableReferralChasing != value)
				{
					_nativeSettings.EnableReferralChasing = value;
					OnPropertyChanged (nameof (EnableReferralChasing));
				}
			}
			get { return _nativeSettings.EnableReferralChasing; }
		}

		public bool EnableRemoteSamResolution {
			set {
				if (_nativeSettings.EnableRemoteSamResolution != value) {
					_nativeSettings.EnableRemoteSamResolution = value;
					OnPropertyChanged (nameof (EnableRemoteSamResolution));
				}
			}
			get { return _nativeSettings.EnableRemoteSamResolution; }
		}

		public int LdapQueryTimeoutSeconds
		{
			set
			{
				if (_nativeSettings.LdapQueryTimeoutSeconds != value)
				{
					// No range check is applied here; the value is stored as entered.
					_nativeSettings.LdapQueryTimeoutSeconds = value;
					OnPropertyChanged (nameof (LdapQueryTimeoutSeconds));
				}
			}
			get { return _nativeSettings.LdapQueryTimeoutSeconds; }
		}

		public bool AutoReloadLastProject
		{
			set
			{
				if (_nativeSettings.AutoReloadLastProject != value)
				{
					_nativeSettings.AutoReloadLastProject = value;
					OnPropertyChanged (nameof (AutoReloadLastProject));
				}
			}
			get { return _nativeSettings.AutoReloadLastProject; }
		}

		public bool AddDrivesNewProjects
		{
			set
			{
				if (_nativeSettings.AddDrivesNewProjects != value)
				{
					_nativeSettings.AddDrivesNewProjects = value;
					OnPropertyChanged (nameof (AddDrivesNewProjects));
				}
			}
			get { return _nativeSettings.AddDrivesNewProjects; }
		}

		public bool ApplyPermissionsColors
		{
			set
			{
				if (_nativeSettings.ApplyPermissionsColors != value)
				{
					_nativeSettings.ApplyPermissionsColors = value;
					OnPropertyChanged (nameof (ApplyPermissionsColors));
				}
			}
			get { return _nativeSettings.ApplyPermissionsColors; }
		}

		public bool EnableAutoUpdateChecks
		{
			set
			{
				if (_nativeSettings.EnableAutoUpdateChecks != value)
				{
					_nativeSettings.EnableAutoUpdateChecks = value;
					OnPropertyChanged (nameof (EnableAutoUpdateChecks));
				}
			}
			get { return _nativeSettings.EnableAutoUpdateChecks; }
		}

		/// <summary> Property that determines if NTFS compression is enabled during save. </summary>
		public bool EnableNtfsCompression
		{
			set
			{
				if (_nativeSettings.EnableNtfsCompression != value)
				{
					_nativeSettings.EnableNtfsCompression = value;
					OnPropertyChanged (nameof (EnableNtfsCompression));
				}
			}
			get { return _nativeSettings.EnableNtfsCompression; }
		}

		public int MaxLogFileEntries
		{
			set
			{
				if (_nativeSettings.MaxLogFileEntries != value)
				{
					// Clamped to 1..99999 after the inequality check, so entering 0 stores 1.
					_nativeSettings.MaxLogFileEntries = Math.Clamp (value, 1, 99999);
					OnPropertyChanged (nameof (MaxLogFileEntries));
				}
			}
			get { return _nativeSettings.MaxLogFileEntries; }
		}

		public bool EnableCrashReporting
		{
			set
			{
				if (_nativeSettings.EnableCrashReporting != value)
				{
					_nativeSettings.EnableCrashReporting = value;
					OnPropertyChanged (nameof (EnableCrashReporting));
				}
			}
			get { return _nativeSettings.EnableCrashReporting; }
		}
		#endregion Miscellaneous Tab Properties

		/* ---------------------------------------------------- */

		#region Email Notifications Tab Properties

		/// <summary> Sends a test email to an address entered by the user. </summary>
		private async Task cmdNetTestEmailAsync ()
		{
			// Owned by the main window rather than the settings dialog; cancelling returns before
			// the busy flag is set.
			var verifyDlg = new TextInputDialog { Owner = Application.Current.MainWindow };
			if (verifyDlg.ShowDialog () != true)
				return;
			IsSendingTestEmail = true;
			try
			{
				// Runs the send on a thread-pool thread so the UI stays responsive, and uses the
				// unsaved copy so the user can test settings before saving them.
				await Task.Run (() => EmailSender.SendTestEmail (_nativeSettings, verifyDlg.InputText));
				// The dialog service is resolved from the host on each call; if it is not
				// registered, the success message is silently skipped.
				AppHost.GetInstance ().GetServiceProvider ().GetService<IDialogService> ()?.ShowMessage (DialogStrings.EmailTestSuccess, null);
			}
			catch (System.Exception ex)
			{
				// Wrapped in a localized message with the original as the inner exception, so
				// listeners see both the friendly text and the cause.
				WeakReferenceMessenger.Default.Send (new System.Exception (DialogStrings.EmailTestError, ex));
			}
			finally
			{
				// Cleared in finally so a failed send still re-enables the UI.
				IsSendingTestEmail = false;
			}
		}

		/// <summary> Boolean flag indicating if a test email is being sent (true) or not (false). </summary>
		public bool IsSendingTestEmail
		{
			set
			{
				// Compares through the property getter, which reads the same backing field.
				if (IsSendingTestEmail != value)
				{
					_isSendingTestEmail = value;
					OnPropertyChanged (nameof (IsSendingTestEmail));
				}
			}
			get
			{
				return _isSendingTestEmail;
			}
		}

		/// <summary>
		/// The SMTP fields, SSL flag and OAuth state all depend on which account type is selected,
		/// so any change of type refreshes all of them at once; their stored values are not
		/// changed.
		/// </summary>
		private void UpdateEmailTypeDependentBindings ()
		{
			OnPropertyChanged (nameof (NotifySMTPServer));
			OnPropertyChanged (nameof (NotifySMTPPort));
			OnPropertyChanged (nameof (NotifyEnableSSL));
			OnPropertyChanged (nameof (IsOAuthMode));
			OnPropertyChanged (nameof (OAuthProfileName));
			OnPropertyChanged (nameof (IsOAuthAuthorized));
		}

		/// <summary> Property that is tied to using an Office 365 account. </summary>
		public bool NotifyEmailOffice365
		{
			set
			{
				// Each account-type setter only changes its own flag; nothing here clears the
				// other two types.
				if (_nativeSettings.EmailTypeOffice365 != value)
				{
					_nativeSettings.EmailTypeOffice365 = value;
					OnPropertyChanged (nameof (NotifyEmailOffice365));
					UpdateEmailTypeDependentBindings ();
				}
			}
			get { return _nativeSettings.EmailTypeOffice365; }
		}

		/// <summary> Property that is tied to using a Google Gmail account. </summary>
		public bool NotifyEmailTypeGmail
		{
			set
			{
				if (_nativeSettings.EmailTypeGmail != value)
				{
					_nativeSettings.EmailTypeGmail = value;
					OnPropertyChanged (nameof (NotifyEmailTypeGmail));
					UpdateEmailTypeDependentBindings ();
				}
			}
			get { return _nativeSettings.EmailTypeGmail; }
		}

		/// <summary> Property that is tied to using a custom SMTP account. </summary>
		public bool NotifyEmailTypeCustom
		{
			set
			{
				if (_nativeSettings.EmailTypeCustom != value)
				{
					_nativeSettings.EmailTypeCustom = value;
					OnPropertyChanged (nameof (NotifyEmailTypeCustom));
					UpdateEmailTypeDependentBindings ();
				}
			}
			get { return _nativeSettings.EmailTypeCustom; }
		}

		/// <summary> True when Office 365 or Gmail OAuth mode is selected. </summary>
		public bool IsOAuthMode => _nativeSettings.EmailTypeGmail || _nativeSettings.EmailTypeOffice365;

		/// <summary> Display name of the authorized OAuth profile, or null if not authorized. </summary>
		public string? OAuthProfileName
		{
			set
			{
				if (_nativeSettings.OAuthProfileName != value)
				{
					_nativeSettings.OAuthProfileName = value;
					OnPropertyChanged (nameof (OAuthProfileName));
					// IsOAuthAuthorized is derived from the profile name, so it must be refreshed
					// together with it.
					OnPropertyChanged (nameof (IsOAuthAuthorized));
				}
			}
			get { return _nativeSettings.OAuthProfileName; }
		}

		/// <summary> True when the selected OAuth provider has an authorized profile (token exists). </summary>
		public bool IsOAuthAuthorized => !string.IsNullOrEmpty (_nativeSettings.OAuthProfileName) && !string.IsNullOrEmpty (_nativeSettings.OAuthRefreshTokenEncrypted);

		/// <summary> True while authorization is in progress. </summary>
		public bool IsAuthorizing
		{
			set
			{
				if (_isAuthorizing != value)
				{
					_isAuthorizing = value;
					OnPropertyChanged (nameof (IsAuthorizing));
				}
			}
			get { return _isAuthorizing; }
		}

		private async Task AuthorizeGmailAsync (CancellationToken ct)
		{
			IsAuthorizing = true;
			// The ten-minute limit is linked with the command's own token, so either a user cancel
			// or the timeout stops the validation.
			using var cts = new CancellationTokenSource (TimeSpan.FromMinutes (10));
			using var linked = CancellationTokenSource.CreateLinkedTokenSource (ct, cts.Token);
			try
			{
				var auth = new GmailSender (_nativeSettings);
				// The sender is built over the working copy, and after validation both OAuth
				// properties are re-raised so the UI re-reads them from that copy.
				await auth.ValidateAsync (linked.Token);
				OnPropertyChanged (nameof (OAuthProfileName));
				OnPropertyChanged (nameof (IsOAuthAuthorized));
				AppHost.GetInstance ().GetServiceProvider ().GetService<IDialogService> ()?.ShowMessage (string.Format (DialogStrings.OAuthAuthorizeSuccess, _nativeSettings.OAuthProfileName), null);
			}
			catch (System.Exception) when (linked.IsCancellationRequested)
			{
				// User cancelled, no need to show a message
			}
			catch (System.Exception ex)
			{
				// Other failures are wrapped with the Gmail-specific message and sent to the
				// messenger.
				WeakReferenceMessenger.Default.Send (new System.Exception (DialogStrings.GmailAuthError, ex));
			}
			finally
			{
				// Resets the flag shared with Office 365 authorization, whichever of the two
				// finishes first.
				IsAuthorizing = false;
			}
		}

		private async Task AuthorizeOffice365Async (CancellationToken ct)
		{
			IsAuthorizing = true;
			// Same ten-minute limit linked with the command token as in the Gmail path.
			using var cts = new CancellationTokenSource (TimeSpan.FromMinutes (10));
			using var linked = CancellationTokenSource.CreateLinkedTokenSource (ct, cts.Token);
			try
			{
				var auth = new O365EmailSender (_nativeSettings);
				await auth.ValidateAsync (linked.Token);
				OnPropertyChanged (nameof (OAuthProfileName));
				OnPropertyChanged (nameof (IsOAuthAuthorized));
				AppHost.GetInstance ().GetServiceProvider ().GetService<IDialogService> ()?.ShowMessage (string.Format (DialogStrings.OAuthAuthorizeSuccess, _nativeSettings.OAuthProfileName), null);
			}
			catch (System.Exception) when (linked.IsCancellationRequested)
			{
				// User cancelled, no need to show a message
			}
			catch (System.Exception ex)
			{
				// Uses the Office 365 error text instead of the Gmail one; otherwise the flow
				// matches AuthorizeGmailAsync.
				WeakReferenceMessenger.Default.Send (new System.Exception (EmailDeliveryStrings.O365AuthGenericError, ex));
			}
			finally
			{
				IsAuthorizing = false;
			}
		}

		private void OnDisconnectOAuth ()
		{
			// The provider is matched by exact, case-sensitive string. Any value other than
			// the Office 365 provider name, including null, closes through the Gmail sender.
			if (_nativeSettings.OAuthProvider == ResourceStringLoader.GetString (401144844))
			{
				IAsyncDataSource authProvider = new GmailSender (_nativeSettings);
				authProvider.Close ();
			}
			else if (_nativeSettings.OAuthProvider == ResourceStringLoader.GetString (401145072))
			{
				IAsyncDataSource authProvider = new O365EmailSender (_nativeSettings);
				authProvider.Close ();
			}
			else
			{
				IAsyncDataSource authProvider = new GmailSender (_nativeSettings);
				authProvider.Close ();
			}
			// Raised after Close so the UI re-reads the profile name and authorization state from
			// the working copy.
			OnPropertyChanged (nameof (OAuthProfileName));
			OnPropertyChanged (nameof (IsOAuthAuthorized));
		}

		public string? NotifyFromAddress
		{
			set
			{
				if (_nativeSettings.EmailFromAddress != value)
				{
					// Null is kept as null; any other value is trimmed before it is stored.
					_nativeSettings.EmailFromAddress = value?.Trim ();
					OnPropertyChanged (nameof(NotifyFromAddress));
				}
			}
			get { return _nativeSettings.EmailFromAddress; }
		}

		public string? NotifySMTPServer
		{
			set
			{
				if (_nativeSettings.EmailSMTPServer != value)
				{
					_nativeSettings.EmailSMTPServer = value.Trim ();
					OnPropertyChanged (nameof (NotifySMTPServer));
				}
			}
			get { return _nativeSettings.EmailSMTPServer; }
		}

		public int NotifySMTPPort
		{
			set
			{
				if (_nativeSettings.EmailSMTPPort != value)
				{
					// Clamped to the TCP port range, so 70000 becomes 65535 and 0 becomes 1.
					_nativeSettings.EmailSMTPPort = Math.Clamp (value, 1, 65535);
					OnPropertyChanged (nameof (NotifySMTPPort));
				}
			}
			get { return _nativeSettings.EmailSMTPPort; }
		}

		public string? NotifySMTPUsername
		{
			set
			{
				// The settings member is spelled EmmailSMTPUsername, and the property maps onto it
				// as it stands.
				if (_nativeSettings.EmmailSMTPUsername != value)
				{
					_nativeSettings.EmmailSMTPUsername = value?.Trim ();
					OnPropertyChanged (nameof (NotifySMTPUsername));
				}
			}
			get { return _nativeSettings.EmmailSMTPUsername; }
		}

		public string? NotifySMTPPassword
		{
			set
			{
				// No equality check is done, so every set re-encrypts and raises a notification;
				// the copy only ever holds the encrypted form.
				_nativeSettings.EmailSMTPPassword = CryptoHelper.EncryptString (value!);
				OnPropertyChanged (nameof (NotifySMTPPassword));
			}
			// Decrypted on every read, so the binding always shows the plain text of the stored
			// cipher text.
			get { return CryptoHelper.DecryptString (_nativeSettings.EmailSMTPPassword); }
		}

		public bool NotifyEnableSSL
		{
			set
			{
				if (_nativeSettings.EmailEnableSSL != value)
				{
					_nativeSettings.EmailEnableSSL = value;
					OnPropertyChanged (nameof (NotifyEnableSSL));
				}
			}
			get { return _nativeSettings.EmailEnableSSL; }
		}

		public bool NotifyAcceptAllCertificates
		{
			set
			{
				if (_nativeSettings.EmailAcceptAllCertificates != value)
				{
					_nativeSettings.EmailAcceptAllCertificates = value;
					OnPropertyChanged (nameof (NotifyAcceptAllCertificates));
				}
			}
			get { return _nativeSettings.EmailAcceptAllCertificates; }
		}

		public string? EmailSubject
		{
			set
			{
				if (_nativeSettings.EmailSubject != value)
				{
					_nativeSettings.EmailSubject = value?.Trim ();
					OnPropertyChanged (nameof (EmailSubject));
				}
			}
			get { return _nativeSettings.EmailSubject; }
		}

		public string? EmailMessageBody
		{
			set
			{
				if (_nativeSettings.EmailMessageBody != value)
				{
					// Trimming removes leading and trailing blank lines from the body as well as
					// spaces.
					_nativeSettings.EmailMessageBody = value?.Trim ();
					OnPropertyChanged (nameof (EmailMessageBody));
				}
			}
			get { return _nativeSettings.EmailMessageBody; }
		}

		#endregion Email Notifications Tab Properties

		/* ---------------------------------------------------- */


		#region Expert Tab Properties

		public bool ResolveHistoricalSids
		{
			set
			{
				if (_nativeSettings.ResolveHistoricalSids != value)
				{
					_nativeSettings.ResolveHistoricalSids = value;
					OnPropertyChanged (nameof (ResolveHistoricalSids));
				}
			}
			get { return _nativeSettings.ResolveHistoricalSids; }
		}

		public bool EnableAccountDetailsCache
		{
			set
			{
				if (_nativeSettings.EnableAccountDetailsCache != value)
				{
					_nativeSettings.EnableAccountDetailsCache = value;
					OnPropertyChanged (nameof (EnableAccountDetailsCache));
				}
			}
			get { return _nativeSettings.EnableAccountDetailsCache; }
		}

		public bool EnableAccountStateResolution
		{
			set
			{
				if (_nativeSettings.EnableAccountStateResolution != value)
				{
					_nativeSettings.EnableAccountStateResolution = value;
					OnPropertyChanged (nameof (EnableAccountStateResolution));
				}
			}
			get { return _nativeSettings.EnableAccountStateResolution; }
		}

		public int ThreadLimit
		{
			set
			{
				if (_nativeSettings.ThreadLimit != value)
				{
					// Stored without clamping, unlike the page and port settings.
					_nativeSettings.ThreadLimit = value;
					OnPropertyChanged (nameof (ThreadLimit));
				}
			}
			get { return _nativeSettings.ThreadLimit; }
		}

		/// <summary> Boolean flag that enables low-priority I/O mode. </summary>
		public bool EnableLowPriorityIoMode
		{
			set
			{
				if (_nativeSettings.EnableLowPriorityIoMode != value)
				{
					_nativeSettings.EnableLowPriorityIoMode = value;
					OnPropertyChanged (nameof (EnableLowPriorityIoMode));
				}
			}
			get { return _nativeSettings.EnableLowPriorityIoMode; }
		}

		#endregion Expert Tab Properties

		/* ---------------------------------------------------- */

		#region Network Tab Properties

		/// <summary> Property indicating whether or not the proxy server is in use. </summary>
		public bool EnableWebProxy
		{
			set
			{
				if (_nativeSettings.EnableWebProxy != value)
				{
					_nativeSettings.EnableWebProxy = value;
					OnPropertyChanged (nameof (EnableWebProxy));
					// Raises change notifications for all the proxy fields, whose stored values
					// are unchanged, so bindings that depend on the proxy toggle refresh together.
					OnPropertyChanged (nameof (ProxyAddress));
					OnPropertyChanged (nameof (ProxyServerPort));
					OnPropertyChanged (nameof (ProxyDomain));
					OnPropertyChanged (nameof (ProxyUsername));
					OnPropertyChanged (nameof (ProxyPassword));
				}
			}
			get { return _nativeSettings.EnableWebProxy; }
		}

		/// <summary> Property that contains the proxy server's address. </summary>
		public string? ProxyAddress
		{
			set
			{
				if (_nativeSettings.ProxyAddress != value)
				{
					_nativeSettings.ProxyAddress = value.Trim ();
					OnPropertyChanged (nameof (ProxyAddress));
				}
			}
			get { return _nativeSettings.ProxyAddress; }
		}

		/// <summary> Property that contains the proxy server's port number. </summary>
		public int ProxyServerPort
		{
			set
			{
				if (_nativeSettings.ProxyServerPort != value)
				{
					// Clamped to 1..65535, the same range as the SMTP port.
					_nativeSettings.ProxyServerPort = Math.Clamp (value, 1, 65535);
					OnPropertyChanged (nameof (ProxyServerPort));
				}
			}
			get { return _nativeSettings.ProxyServerPort; }
		}

		/// <summary> Property that contains the proxy server's domain for authentication. </summary>
		public string? ProxyDomain
		{
			set
			{
				if (_nativeSettings.ProxyDomain != value)
				{
					_nativeSettings.ProxyDomain = value?.Trim ();
					OnPropertyChanged (nameof (ProxyDomain));
				}
			}
			get { return _nativeSettings.ProxyDomain; }
		}

		/// <summary> Property that contains the username for proxy server authentication. </summary>
		public string? ProxyUsername
		{
			set
			{
				if (_nativeSettings.ProxyUsername != value)
				{
					_nativeSettings.ProxyUsername = value?.Trim ();
					OnPropertyChanged (nameof (ProxyUsername));
				}
			}
			get { return _nativeSettings.ProxyUsername; }
		}

		/// <summary> Property that contains the password for proxy server authentication. </summary>
		public string ProxyPassword
		{
			set
			{
				// As with the SMTP password, each set encrypts and notifies unconditionally, and
				// the getter decrypts on every read.
				_nativeSettings.ProxyPasswordEncrypted = CryptoHelper.EncryptString (value);
				OnPropertyChanged (nameof (ProxyPassword));
			}
			get { return CryptoHelper.DecryptString (_nativeSettings.ProxyPasswordEncrypted); }
		}

		#endregion Network Tab Properties
	}
}
