using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace Views
{
    /**
    * <summary>
    * Provides an implementation of the settings input options.
    * </summary>
    */
    public sealed class SettingsViewModel : ViewModelBase
    {
        #region Member Variables
        /// <summary>
        /// Every property below reads and writes this copy, never GlobalSettings.Instance directly.
        /// Edits stay private to this dialog until SaveResultsInputs swaps the copy in, so closing
        /// the window without saving discards them.
        /// </summary>
        private readonly GlobalSettings _clone;
        private bool _isSendingTestEmail;
        #endregion

        #region Constructors
        public SettingsViewModel()
        {
            // The copy must be deep, not shallow. Otherwise edits to nested setting objects would
            // reach the live settings before the user saves.
            _clone = GlobalSettings.Instance.DeepCopy();

            // The false argument tells MVVM Light not to keep the command targets alive. The
            // commands hold their handlers weakly, so this view model must stay referenced by its
            // owner for the commands to keep firing.
            SaveRelayCommand = new RelayCommand<Window>(SaveResultsInputs, false);
            TestEmailCommand = new RelayCommand(TestEmailCommandInputs, false);
            HelpCommand = new RelayCommand(() => HelpLauncher.atj(StringLookup.ux(1138978027)), false);
            BrowseShellContextProjectCommand = new RelayCommand(BrowseShellContextProject, false);
        }
        #endregion

        #region Public Properties
        public RelayCommand<Window> SaveRelayCommand { get; set; }
        public RelayCommand TestEmailCommand { get; set; }
        public RelayCommand HelpCommand { get; set; }
        public RelayCommand BrowseShellContextProjectCommand { get; set; }
        #endregion

        /**
        * <summary>
        * Saves the results.
        * </summary>
        *
        * <param name="win">   The window. </param>
        */
        private void SaveResultsInputs(Window win)
        {
            // The copy becomes the live settings before Save runs. The new values are in effect in
            // memory even when Save throws. From here on, _clone and GlobalSettings.Instance are
            // the same object.
            GlobalSettings.Instance = _clone;
            try
            {
                GlobalSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                // A failed save is only reported through the messenger. Execution continues and
                // the dialog still closes with a true result.
                Messenger.Default.Send<Exception>(ex);
            }
            // Setting DialogResult closes a window opened with ShowDialog. The window passed in
            // must have been shown that way.
            win.DialogResult = true;
        }

        /**
        * <summary>
        * Gets or sets the size of the grid page.
        * </summary>
        *
        * <value>
        * The size of the grid page.
        * </value>
        */
        public int GridPageSize
        {
            get { return _clone.GridPageSize; }
            set
            {
                if (_clone.GridPageSize != value)
                {
                    // The comparison uses the raw input, not the clamped value. With 1 stored,
                    // entering 0 clamps back to 1 but still raises the notification, so the bound
                    // control is refreshed to show 1. The same pattern applies to every clamped
                    // property below.
                    _clone.GridPageSize = Math.Clamp(value, 1, 9999);
                    RaisePropertyChanged(() => GridPageSize);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the number of grid page button numeric.
        * </summary>
        *
        * <value>
        * The number of grid page button numeric.
        * </value>
        */
        public int GridPageButtonNumericCount
        {
            get { return _clone.GridPageButtonNumericCount; }
            set
            {
                if (_clone.GridPageButtonNumericCount != value)
                {
                    // Clamped to 1 to 99. For example, 150 is stored as 99 and 0 as 1.
                    _clone.GridPageButtonNumericCount = Math.Clamp(value, 1, 99);
                    RaisePropertyChanged(() => GridPageButtonNumericCount);
                }
            }
        }

        /**
        * <summary>
        * Provides an input method for allowing the selection of
        * a project file for the shell context menu feature.
        * </summary>
        */
        public void BrowseShellContextProject()
        {
            var dlg = new OpenFileDialog
            {
                DefaultExt = StringLookup.ux(1138974074),
                Filter = GlobalStrings.ProjectFileFilter
            };
            bool? result = dlg.ShowDialog();
            // Only an explicit true from the file dialog counts as a selection. False and null
            // both leave the current path unchanged.
            if (result == true)
            {
                if (!string.IsNullOrEmpty(dlg.FileName))
                {
                    // The path is assigned through the property rather than the field, so trimming
                    // and the change notification apply.
                    ShellContextMenuProjectPath = dlg.FileName;
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable tooltips.
        * </summary>
        *
        * <value>
        * True if enable tooltips, false if not.
        * </value>
        */
        public bool EnableTooltips
        {
            get { return _clone.EnableTooltips; }
            set
            {
                if (_clone.EnableTooltips != value)
                {
                    _clone.EnableTooltips = value;
                    RaisePropertyChanged(() => EnableTooltips);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the automatic reload last project.
        * </summary>
        *
        * <value>
        * True if automatic reload last project, false if not.
        * </value>
        */
        public bool AutoReloadLastProject
        {
            get { return _clone.AutoReloadLastProject; }
            set
            {
                if (_clone.AutoReloadLastProject != value)
                {
                    _clone.AutoReloadLastProject = value;
                    RaisePropertyChanged(() => AutoReloadLastProject);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the apply permissions colors.
        * </summary>
        *
        * <value>
        * True to enable, false to disable the apply permissions colors.
        * </value>
        */
        public bool ApplyPermissionsColors
        {
            get { return _clone.ApplyPermissionsColors; }
            set
            {
                if (_clone.ApplyPermissionsColors != value)
                {
                    _clone.ApplyPermissionsColors = value;
                    RaisePropertyChanged(() => ApplyPermissionsColors);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable automatic update checks.
        * </summary>
        *
        * <value>
        * True if enable automatic update checks, false if not.
        * </value>
        */
        public bool EnableAutoUpdateChecks
        {
            get { return _clone.EnableAutoUpdateChecks; }
            set
            {
                if (_clone.EnableAutoUpdateChecks != value)
                {
                    _clone.EnableAutoUpdateChecks = value;
                    RaisePropertyChanged(() => EnableAutoUpdateChecks);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable ntfs compression.
        * </summary>
        *
        * <value>
        * True if enable ntfs compression, false if not.
        * </value>
        */
        public bool EnableNtfsCompression
        {
            get { return _clone.EnableNtfsCompression; }
            set
            {
                if (_clone.EnableNtfsCompression != value)
                {
                    _clone.EnableNtfsCompression = value;
                    RaisePropertyChanged(() => EnableNtfsCompression);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the maximum number of log file entries.
        * </summary>
        *
        * <value>
        * The maximum number of log file entries.
        * </value>
        */
        public int MaxLogFileEntries
        {
            get { return _clone.MaxLogFileEntries; }
            set
            {
                if (_clone.MaxLogFileEntries != value)
                {
                    // Clamped to 1 to 99999, so the log always keeps at least one entry.
                    _clone.MaxLogFileEntries = Math.Clamp(value, 1, 99999);
                    RaisePropertyChanged(() => MaxLogFileEntries);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable crash reporting.
        * </summary>
        *
        * <value>
        * True if enable crash reporting, false if not.
        * </value>
        */
        public bool EnableCrashReporting
        {
            get { return _clone.EnableCrashReporting; }
            set
            {
                if (_clone.EnableCrashReporting != value)
                {
                    _clone.EnableCrashReporting = value;
                    RaisePropertyChanged(() => EnableCrashReporting);
                }
            }
        }

        /**
        * <summary>
        * Test email command inputs.
        * </summary>
        */
        private void TestEmailCommandInputs()
        {
            var sd = new TextInputDialog()
            {
                Owner = Application.Current.MainWindow
            };
            // ShowDialog returns a nullable bool. Only true means the user confirmed, so a
            // cancelled or closed dialog sends nothing.
            if (sd.ShowDialog() == true)
            {
                // The send runs on a worker thread so the settings window stays responsive while
                // the mail goes out.
                BackgroundWorker _worker = new BackgroundWorker();
                _worker.DoWork += delegate
                {
                    IsSendingTestEmail = true;
                    // This sends using the unsaved copy, so the test reflects the values currently
                    // on screen rather than the saved settings. Any exception thrown here is
                    // caught by BackgroundWorker and surfaces as e.Error in the completed handler.
                    EmailSender.azx(_clone, sd.GetEnteredValue());
                };
                // Specify what should happen when the Do Work is completed.
                _worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
                {
                    // The busy flag is cleared before branching, so it resets whether the send
                    // failed or succeeded.
                    IsSendingTestEmail = false;
                    if (e.Error != null)
                    {
                        Messenger.Default.Send<Exception>(e.Error);
                    }
                    else
                    {
                        var diag = SimpleIoc.Default.GetInstance<IDialogService>();
                        diag.ShowMessage(StringLookup.ux(1138978044), null);
                    }
                };
                _worker.RunWorkerAsync();
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether this object is sending test email.
        * </summary>
        *
        * <value>
        * True if this object is sending test email, false if not.
        * </value>
        */
        public bool IsSendingTestEmail
        {
            get { return _isSendingTestEmail; }
            set
            {
                if (_isSendingTestEmail != value)
                {
                    _isSendingTestEmail = value;
                    RaisePropertyChanged(() => IsSendingTestEmail);
                }
            }
        }

        /**
        * <summary>
        * Notifies to all.
        * </summary>
        */
        private void NotifyToAll()
        {
            // Raised whenever either email type flag changes, so that bindings on the server, port
            // and SSL fields re-read their values.
            RaisePropertyChanged(() => NotifySMTPServer);
            RaisePropertyChanged(() => NotifySMTPPort);
            RaisePropertyChanged(() => NotifyEnableSSL);
        }

        /**
        * <summary>
        * Gets or sets a flag that indicates if the email address is gmail.
        * </summary>
        *
        * <value>
        * The notify email type Gmail.
        * </value>
        */
        public bool NotifyEmailTypeGmail
        {
            get { return _clone.EmailTypeGmail; }
            set
            {
                if (_clone.EmailTypeGmail != value)
                {
                    _clone.EmailTypeGmail = value;
                    RaisePropertyChanged(() => NotifyEmailTypeGmail);
                    // The Gmail and custom flags are stored independently here. Setting one does
                    // not clear the other in this class.
                    NotifyToAll();
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the notify email type custom.
        * </summary>
        *
        * <value>
        * The notify email type custom.
        * </value>
        */
        public bool NotifyEmailTypeCustom
        {
            get { return _clone.EmailTypeCustom; }
            set
            {
                if (_clone.EmailTypeCustom != value)
                {
                    _clone.EmailTypeCustom = value;
                    RaisePropertyChanged(() => NotifyEmailTypeCustom);
                    NotifyToAll();
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the shell context menu load project.
        * </summary>
        *
        * <value>
        * The shell context menu load project.
        * </value>
        */
        public bool ShellContextMenuLoadProject
        {
            get { return _clone.ShellContextMenuLoadProject; }
            set
            {
                if (_clone.ShellContextMenuLoadProject != value)
                {
                    _clone.ShellContextMenuLoadProject = value;
                    RaisePropertyChanged(() => ShellContextMenuLoadProject);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the full pathname of the shell context menu project file.
        * </summary>
        *
        * <value>
        * The full pathname of the shell context menu project file.
        * </value>
        */
        public string ShellContextMenuProjectPath
        {
            get { return _clone.ShellContextMenuProjectPath; }
            set
            {
                if (_clone.ShellContextMenuProjectPath != value)
                {
                    // Stored values are trimmed, but the comparison is against the untrimmed
                    // input. Entering " x" when "x" is stored still raises a notification, and the
                    // view then shows "x".
                    _clone.ShellContextMenuProjectPath = value.Trim();
                    RaisePropertyChanged(() => ShellContextMenuProjectPath);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the email from address.
        * </summary>
        *
        * <value>
        * The notify from address.
        * </value>
        */
        public string NotifyFromAddress
        {
            get { return _clone.EmailFromAddress; }
            set
            {
                if (_clone.EmailFromAddress != value)
                {
                    _clone.EmailFromAddress = value.Trim();
                    RaisePropertyChanged(() => NotifyFromAddress);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the notify smtp server.
        * </summary>
        *
        * <value>
        * The notify smtp server.
        * </value>
        */
        public string NotifySMTPServer
        {
            get { return _clone.EmailSMTPServer; }
            set
            {
                if (_clone.EmailSMTPServer != value)
                {
                    _clone.EmailSMTPServer = value.Trim();
                    RaisePropertyChanged(() => NotifySMTPServer);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the mail port.
        * </summary>
        *
        * <value>
        * The mail port.
        * </value>
        */
        public int NotifySMTPPort
        {
            get { return _clone.EmailSMTPPort; }
            set
            {
                if (_clone.EmailSMTPPort != value)
                {
                    // Clamped to the valid TCP port range, 1 to 65535. For example, 70000 is
                    // stored as 65535 and 0 as 1.
                    _clone.EmailSMTPPort = Math.Clamp(value, 1, 65535);
                    RaisePropertyChanged(() => NotifySMTPPort);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the notify smtp username.
        * </summary>
        *
        * <value>
        * The notify smtp username.
        * </value>
        */
        public string NotifySMTPUsername
        {
            get { return _clone.EmmailSMTPUsername; }
            set
            {
                if (_clone.EmmailSMTPUsername != value)
                {
                    _clone.EmmailSMTPUsername = value.Trim();
                    RaisePropertyChanged(() => NotifySMTPUsername);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the notify smtp password.
        * </summary>
        *
        * <value>
        * The notify smtp password.
        * </value>
        */
        public string NotifySMTPPassword
        {
            // The settings hold the password in encrypted form. The view gets and sets plain text,
            // and the conversion happens in this getter and setter.
            get { return CryptoHelper.DecryptString(_clone.EmailSMTPPassword); }
            set
            {
                if (_clone.EmailSMTPPassword != value)
                {
                    // The value is encrypted before storing and is not trimmed, unlike the other
                    // text settings.
                    _clone.EmailSMTPPassword = CryptoHelper.EncryptString(value);
                    RaisePropertyChanged(() => NotifySMTPPassword);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether SSL is enabled for the notification email.
        * </summary>
        *
        * <value>
        * True if SSL is enabled for the notification email, false if not.
        * </value>
        */
        public bool NotifyEnableSSL
        {
            get { return _clone.EmailEnableSSL; }
            set
            {
                if (_clone.EmailEnableSSL != value)
                {
                    _clone.EmailEnableSSL = value;
                    RaisePropertyChanged(() => NotifyEnableSSL);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the email subject.
        * </summary>
        *
        * <value>
        * The email subject.
        * </value>
        */
        public string EmailSubject
        {
            get { return _clone.EmailSubject; }
            set
            {
                if (_clone.EmailSubject != value)
                {
                    _clone.EmailSubject = value.Trim();
                    RaisePropertyChanged(() => EmailSubject);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the email body.
        * </summary>
        *
        * <value>
        * The email body.
        * </value>
        */
        public string EmailMessageBody
        {
            get { return _clone.EmailMessageBody; }
            set
            {
                if (_clone.EmailMessageBody != value)
                {
                    _clone.EmailMessageBody = value.Trim();
                    RaisePropertyChanged(() => EmailMessageBody);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable account details cache.
        * </summary>
        *
        * <value>
        * True if enable account details cache, false if not.
        * </value>
        */
        public bool EnableAccountDetailsCache
        {
            get { return _clone.EnableAccountDetailsCache; }
            set
            {
                if (_clone.EnableAccountDetailsCache != value)
                {
                    _clone.EnableAccountDetailsCache = value;
                    RaisePropertyChanged(() => EnableAccountDetailsCache);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable account state resolution.
        * </summary>
        *
        * <value>
        * True if enable account state resolution, false if not.
        * </value>
        */
        public bool EnableAccountStateResolution
        {
            get { return _clone.EnableAccountStateResolution; }
            set
            {
                if (_clone.EnableAccountStateResolution != value)
                {
                    _clone.EnableAccountStateResolution = value;
                    RaisePropertyChanged(() => EnableAccountStateResolution);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the thread limit.
        * </summary>
        *
        * <value>
        * The thread limit.
        * </value>
        */
        public int ThreadLimit
        {
            get { return _clone.ThreadLimit; }
            set
            {
                if (_clone.ThreadLimit != value)
                {
                    // Unlike the other numeric settings, this one is stored as given, with no
                    // clamping in this class.
                    _clone.ThreadLimit = value;
                    RaisePropertyChanged(() => ThreadLimit);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable low priority input/output mode.
        * </summary>
        *
        * <value>
        * True if enable low priority input/output mode, false if not.
        * </value>
        */
        public bool EnableLowPriorityIoMode
        {
            get { return _clone.EnableLowPriorityIoMode; }
            set
            {
                if (_clone.EnableLowPriorityIoMode != value)
                {
                    _clone.EnableLowPriorityIoMode = value;
                    RaisePropertyChanged(() => EnableLowPriorityIoMode);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets a value indicating whether the enable web proxy.
        * </summary>
        *
        * <value>
        * True if enable web proxy, false if not.
        * </value>
        */
        public bool EnableWebProxy
        {
            get { return _clone.EnableWebProxy; }
            set
            {
                if (_clone.EnableWebProxy != value)
                {
                    // Changing this flag also raises notifications for every proxy field, so their
                    // bindings re-read the values together.
                    _clone.EnableWebProxy = value;
                    RaisePropertyChanged(() => EnableWebProxy);
                    RaisePropertyChanged(() => ProxyAddress);
                    RaisePropertyChanged(() => ProxyServerPort);
                    RaisePropertyChanged(() => ProxyDomain);
                    RaisePropertyChanged(() => ProxyUsername);
                    RaisePropertyChanged(() => ProxyPassword);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the proxyAddress.
        * </summary>
        *
        * <value>
        * The proxyAddress.
        * </value>
        */
        public string ProxyAddress
        {
            get { return _clone.ProxyAddress; }
            set
            {
                if (_clone.ProxyAddress != value)
                {
                    _clone.ProxyAddress = value.Trim();
                    RaisePropertyChanged(() => ProxyAddress);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the server port that is used by the proxy.
        * </summary>
        *
        * <value>
        * The proxy server port.
        * </value>
        */
        public int ProxyServerPort
        {
            get { return _clone.ProxyServerPort; }
            set
            {
                if (_clone.ProxyServerPort != value)
                {
                    // Clamped to the valid TCP port range, 1 to 65535.
                    _clone.ProxyServerPort = Math.Clamp(value, 1, 65535);
                    RaisePropertyChanged(() => ProxyServerPort);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the proxy domain.
        * </summary>
        *
        * <value>
        * The proxy domain.
        * </value>
        */
        public string ProxyDomain
        {
            get { return _clone.ProxyDomain; }
            set
            {
                if (_clone.ProxyDomain != value)
                {
                    _clone.ProxyDomain = value.Trim();
                    RaisePropertyChanged(() => ProxyDomain);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the proxy username.
        * </summary>
        *
        * <value>
        * The proxy username.
        * </value>
        */
        public string ProxyUsername
        {
            get { return _clone.ProxyUsername; }
            set
            {
                if (_clone.ProxyUsername != value)
                {
                    _clone.ProxyUsername = value.Trim();
                    RaisePropertyChanged(() => ProxyUsername);
                }
            }
        }

        /**
        * <summary>
        * Gets or sets the proxy's password.
        * </summary>
        *
        * <value>
        * The proxy password.
        * </value>
        */
        public string ProxyPassword
        {
            get { return CryptoHelper.DecryptString(_clone.ProxyPasswordEncrypted); }
            set
            {
                if (ProxyPassword != value)
                {
                    // Like the SMTP password, this value is stored encrypted, after trimming.
                    _clone.ProxyPasswordEncrypted = CryptoHelper.EncryptString(value.Trim());
                    RaisePropertyChanged(() => ProxyPassword);
                }
            }
        }
    }
}
