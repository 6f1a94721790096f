namespace PermissionsReporter.Core.Strings {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class DirectoryEntryStrings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PermissionsReporter.Core.Strings.DirectoryEntryStrings", typeof(DirectoryEntryStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        private static string L(string key) => ResourceManager.GetString(key, resourceCulture) ?? string.Empty;

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string NullOrUnknownWellKnownSidError => L("NullOrUnknownWellKnownSidError");
    }
}
