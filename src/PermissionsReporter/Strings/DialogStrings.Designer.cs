namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for dialogs and short status messages.
    ///
    /// Source of truth: <c>Strings\DialogStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class DialogStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.DialogStrings", typeof(DialogStrings).Assembly));
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string HeaderError { get { return L("HeaderError"); } }

        public static string HeaderInfo { get { return L("HeaderInfo"); } }

        public static string HeaderConfirm { get { return L("HeaderConfirm"); } }

        public static string HeaderPrompt { get { return L("HeaderPrompt"); } }

        public static string ButtonYesProceed { get { return L("ButtonYesProceed"); } }

        public static string ButtonNoCancel { get { return L("ButtonNoCancel"); } }

        public static string BrowserLaunchFailed { get { return L("BrowserLaunchFailed"); } }

        public static string ProjectSavedTitle { get { return L("ProjectSavedTitle"); } }

        public static string ProjectSavedInstruction { get { return L("ProjectSavedInstruction"); } }

        public static string ProjectSavedContent { get { return L("ProjectSavedContent"); } }

        public static string DontShowAgain { get { return L("DontShowAgain"); } }

        public static string DontShowThisMessage { get { return L("DontShowThisMessage"); } }

        public static string UnsavedChangesExitConfirm { get { return L("UnsavedChangesExitConfirm"); } }

        public static string UnsavedChangesProceedConfirm { get { return L("UnsavedChangesProceedConfirm"); } }

        public static string UnsavedChangesCloseConfirm { get { return L("UnsavedChangesCloseConfirm"); } }

        public static string ProjectLoadFailed { get { return L("ProjectLoadFailed"); } }

        public static string ProjectSaveFailed { get { return L("ProjectSaveFailed"); } }

        public static string ErrorNotificationTitle { get { return L("ErrorNotificationTitle"); } }

        public static string ErrorNotificationContent { get { return L("ErrorNotificationContent"); } }

        public static string ErrorNotificationVerification { get { return L("ErrorNotificationVerification"); } }

        public static string LicenseKeyAlreadyInstalled { get { return L("LicenseKeyAlreadyInstalled"); } }

        public static string LicenseKeyAccepted { get { return L("LicenseKeyAccepted"); } }

        public static string LicenseRemoveConfirm { get { return L("LicenseRemoveConfirm"); } }

        public static string LicenseRevertedToFree { get { return L("LicenseRevertedToFree"); } }

        public static string LicenseWarningTitle { get { return L("LicenseWarningTitle"); } }

        public static string LicenseWarningInstruction { get { return L("LicenseWarningInstruction"); } }

        public static string LicenseWarningContent { get { return L("LicenseWarningContent"); } }

        public static string TrialOfferTitle { get { return L("TrialOfferTitle"); } }

        public static string TrialOfferInstruction { get { return L("TrialOfferInstruction"); } }

        public static string TrialOfferContent { get { return L("TrialOfferContent"); } }

        public static string TrialOfferFooter { get { return L("TrialOfferFooter"); } }

        public static string TrialNoticeTitle { get { return L("TrialNoticeTitle"); } }

        public static string TrialNoticeInstruction { get { return L("TrialNoticeInstruction"); } }

        public static string TrialNoticeContent { get { return L("TrialNoticeContent"); } }

        public static string TrialNoticeButtonInstallKey { get { return L("TrialNoticeButtonInstallKey"); } }

        public static string LicenseLimitTitle { get { return L("LicenseLimitTitle"); } }

        public static string LicenseLimitInstruction { get { return L("LicenseLimitInstruction"); } }

        public static string LicenseLimitButtonStartTrial { get { return L("LicenseLimitButtonStartTrial"); } }

        public static string LicenseLimitButtonUpgrade { get { return L("LicenseLimitButtonUpgrade"); } }

        public static string UnsupportedFeature { get { return L("UnsupportedFeature"); } }

        public static string TrialAlreadyInstalled { get { return L("TrialAlreadyInstalled"); } }

        public static string TrialAlreadyUsed { get { return L("TrialAlreadyUsed"); } }

        public static string TrialInstallSuccess { get { return L("TrialInstallSuccess"); } }

        public static string ClearPostScanFilterConfirm { get { return L("ClearPostScanFilterConfirm"); } }

        public static string RemoveRuleGroupConfirm { get { return L("RemoveRuleGroupConfirm"); } }

        public static string AddPrincipalError { get { return L("AddPrincipalError"); } }

        public static string DirectoryPickerComError { get { return L("DirectoryPickerComError"); } }

        public static string DirectoryPickerError { get { return L("DirectoryPickerError"); } }

        public static string AuthTestSuccess { get { return L("AuthTestSuccess"); } }

        public static string AuthTestFailed { get { return L("AuthTestFailed"); } }

        public static string OAuthAuthorizeSuccess { get { return L("OAuthAuthorizeSuccess"); } }

        public static string EmailTestSuccess { get { return L("EmailTestSuccess"); } }

        public static string FilterFromStatFailed { get { return L("FilterFromStatFailed"); } }

        public static string FilterFromPresetFailed { get { return L("FilterFromPresetFailed"); } }

        public static string ClipboardCopyFailed { get { return L("ClipboardCopyFailed"); } }

        public static string ExportFailed { get { return L("ExportFailed"); } }

        public static string ComparisonImportFailed { get { return L("ComparisonImportFailed"); } }

        public static string ComparisonFailed { get { return L("ComparisonFailed"); } }

        public static string ExportSuccess { get { return L("ExportSuccess"); } }

        public static string EventLogSaved { get { return L("EventLogSaved"); } }

        public static string OutOfMemoryError { get { return L("OutOfMemoryError"); } }

        public static string UnexpectedFatalError { get { return L("UnexpectedFatalError"); } }

        public static string WaitForShareDiscovery { get { return L("WaitForShareDiscovery"); } }

        public static string WaitForEmailTest { get { return L("WaitForEmailTest"); } }

        public static string EmailTestError { get { return L("EmailTestError"); } }

        public static string GmailAuthError { get { return L("GmailAuthError"); } }

        public static string AsyncThreadCaughtUnexpectedException { get { return L("AsyncThreadCaughtUnexpectedException"); } }

        public static string ComparisonOperationCompleted { get { return L("ComparisonOperationCompleted"); } }

        public static string LanguageChangedRestart { get { return L("LanguageChangedRestart"); } }

        public static string TrialNoticeFooter { get { return L("TrialNoticeFooter"); } }
    }
}
