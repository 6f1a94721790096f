namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for the add-folder view.
    ///
    /// Source of truth: <c>Strings\AddFolderStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class AddFolderStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.AddFolderStrings", typeof(AddFolderStrings).Assembly));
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

        public static string DiscoveringSharesText { get { return L("DiscoveringSharesText"); } }

        public static string CancelingPleaseWaitText { get { return L("CancelingPleaseWaitText"); } }

        public static string AddSingleFolderLabel { get { return L("AddSingleFolderLabel"); } }

        public static string FolderPathWatermark { get { return L("FolderPathWatermark"); } }

        public static string EnvironmentVariableTooltip { get { return L("EnvironmentVariableTooltip"); } }

        public static string ImportFolderListLabel { get { return L("ImportFolderListLabel"); } }

        public static string ImportFolderListWatermark { get { return L("ImportFolderListWatermark"); } }

        public static string DiscoverSharesLabel { get { return L("DiscoverSharesLabel"); } }

        public static string ComputersLabel { get { return L("ComputersLabel"); } }

        public static string ComputersWatermark { get { return L("ComputersWatermark"); } }

        public static string ImportComputersTooltip { get { return L("ImportComputersTooltip"); } }

        public static string DomainsLabel { get { return L("DomainsLabel"); } }

        public static string DomainsWatermark { get { return L("DomainsWatermark"); } }

        public static string NoItemsText { get { return L("NoItemsText"); } }

        public static string CheckAllLabel { get { return L("CheckAllLabel"); } }

        public static string UncheckAllLabel { get { return L("UncheckAllLabel"); } }

        public static string IgnoreSpecialSharesLabel { get { return L("IgnoreSpecialSharesLabel"); } }

        public static string StartDiscoveryLabel { get { return L("StartDiscoveryLabel"); } }
    }
}
