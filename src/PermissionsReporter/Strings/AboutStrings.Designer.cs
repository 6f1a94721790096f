namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for the About dialog.
    ///
    /// Source of truth: <c>Strings\AboutStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class AboutStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.AboutStrings", typeof(AboutStrings).Assembly));
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string GeneralInfoTab { get { return L("GeneralInfoTab"); } }

        public static string ProgramInfoHeader { get { return L("ProgramInfoHeader"); } }

        public static string VersionLabel { get { return L("VersionLabel"); } }

        public static string CopyrightLabel { get { return L("CopyrightLabel"); } }

        public static string CopyrightSuffix { get { return L("CopyrightSuffix"); } }

        public static string CopyrightWarning { get { return L("CopyrightWarning"); } }

        public static string AboutUsHeader { get { return L("AboutUsHeader"); } }

        public static string CompanyDescription { get { return L("CompanyDescription"); } }

        public static string FolderSizesDescription { get { return L("FolderSizesDescription"); } }

        public static string DuplicateFileDetectiveDescription { get { return L("DuplicateFileDetectiveDescription"); } }

        public static string SqlBackupMasterDescription { get { return L("SqlBackupMasterDescription"); } }

        public static string PermissionsReporterDescription { get { return L("PermissionsReporterDescription"); } }

        public static string EulaTab { get { return L("EulaTab"); } }

        public static string OpenSourceLicensesTab { get { return L("OpenSourceLicensesTab"); } }

        public static string LicenseAttributionsHeader { get { return L("LicenseAttributionsHeader"); } }

        public static string OpenSourceIntro { get { return L("OpenSourceIntro"); } }
    }
}
