namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable error texts written to the scan log.
    ///
    /// Source of truth: <c>Strings\ErrorStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class ErrorStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.ErrorStrings", typeof(ErrorStrings).Assembly));
            }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string IndeterminateResultForSid { get { return L("IndeterminateResultForSid"); } }

        public static string SidLookupForFolderFailed { get { return L("SidLookupForFolderFailed"); } }
    }
}
