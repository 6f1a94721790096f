namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable prompts shown in dialogs.
    ///
    /// Source of truth: <c>Strings\Messages.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class Messages {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.Messages", typeof(Messages).Assembly));
            }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string SelectFolderToReport { get { return L("SelectFolderToReport"); } }
    }
}
