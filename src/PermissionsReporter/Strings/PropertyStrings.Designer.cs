namespace PermissionsReporter.Strings {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class PropertyStrings {
        
        private static global::System.Resources.ResourceManager _resourceMan;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(_resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.PropertyStrings", typeof(PropertyStrings).Assembly);
                    _resourceMan = temp;
                }
                return _resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) => ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;

        public static string ViewTitle => L("ViewTitle");
        public static string PermissionDifferencesLabel => L("PermissionDifferencesLabel");
        public static string ThresholdReadOrGreater => L("ThresholdReadOrGreater");
        public static string ThresholdWriteOrGreater => L("ThresholdWriteOrGreater");
        public static string ThresholdModifyOrGreater => L("ThresholdModifyOrGreater");
        public static string DiffReasonOnlyOnParent => L("DiffReasonOnlyOnParent");
        public static string DiffReasonNotOnParent => L("DiffReasonNotOnParent");
    }
}
