namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for email delivery and the Gmail and Office 365
    /// authorization flows.
    ///
    /// Source of truth: <c>Strings\EmailDeliveryStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class EmailDeliveryStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.EmailDeliveryStrings", typeof(EmailDeliveryStrings).Assembly));
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string TestEmailSubjectFormat { get { return L("TestEmailSubjectFormat"); } }

        public static string TestEmailBodyFormat { get { return L("TestEmailBodyFormat"); } }

        public static string ProviderNotAuthorizedFormat { get { return L("ProviderNotAuthorizedFormat"); } }

        public static string O365AuthGenericError { get { return L("O365AuthGenericError"); } }

        public static string EmailRecipientsMissing { get { return L("EmailRecipientsMissing"); } }

        public static string EmailServerMissing { get { return L("EmailServerMissing"); } }

        public static string EmailFromAddressMissing { get { return L("EmailFromAddressMissing"); } }

        // ----- Gmail-specific -----

        public static string GmailAuthSuccessHeading { get { return L("GmailAuthSuccessHeading"); } }

        public static string GmailAuthSuccessBody { get { return L("GmailAuthSuccessBody"); } }

        public static string GmailAuthRequired { get { return L("GmailAuthRequired"); } }

        public static string GmailAuthRevokedFormat { get { return L("GmailAuthRevokedFormat"); } }

        // ----- Office 365-specific -----

        public static string O365AuthSuccessHeading { get { return L("O365AuthSuccessHeading"); } }

        public static string O365AuthSuccessBody { get { return L("O365AuthSuccessBody"); } }

        public static string O365AuthFailureHeading { get { return L("O365AuthFailureHeading"); } }

        public static string O365AuthFailedFormat { get { return L("O365AuthFailedFormat"); } }

        public static string O365NoCodeReceived { get { return L("O365NoCodeReceived"); } }

        public static string O365AuthRequired { get { return L("O365AuthRequired"); } }

        public static string O365AuthRevokedFormat { get { return L("O365AuthRevokedFormat"); } }

        public static string O365TokenRefreshFailedFormat { get { return L("O365TokenRefreshFailedFormat"); } }

        public static string O365EmailSendFailedFormat { get { return L("O365EmailSendFailedFormat"); } }

        public static string O365UserInfoFailedFormat { get { return L("O365UserInfoFailedFormat"); } }

        public static string O365CodeExchangeFailedFormat { get { return L("O365CodeExchangeFailedFormat"); } }
    }
}
