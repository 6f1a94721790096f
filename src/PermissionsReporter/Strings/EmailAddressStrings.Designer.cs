namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for the email address prompt.
    ///
    /// Source of truth: <c>Strings\EmailAddressStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class EmailAddressStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.EmailAddressStrings", typeof(EmailAddressStrings).Assembly));
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string ViewTitle { get { return L("ViewTitle"); } }

        public static string PromptText { get { return L("PromptText"); } }
    }
}
