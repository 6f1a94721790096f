namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Well-known Windows identities by SID.
/// </summary>
public static class WindowsIdentityManager
{
    /// <summary>
    /// SID strings and glob patterns ("*" for the rest of the SID) of the built-in principals a
    /// project can leave out of its output.
    /// </summary>
    public static class SidStrings
    {
        /// <summary>NT AUTHORITY\SYSTEM.</summary>
        public const string System = "S-1-5-18";

        /// <summary>BUILTIN\Administrators.</summary>
        public const string BuiltinAdministrators = "S-1-5-32-544";

        /// <summary>CREATOR OWNER.</summary>
        public const string CreatorOwnerRights = "S-1-3-0";

        /// <summary>CREATOR GROUP.</summary>
        public const string CreatorOwnerGroup = "S-1-3-1";

        /// <summary>NT SERVICE\TrustedInstaller.</summary>
        public const string NTServiceTrustedInstaller = "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464";

        /// <summary>Every service SID (NT SERVICE\...), under the service RID 80.</summary>
        public const string WellKnownServicePrincipalRID = "S-1-5-80-*";

        /// <summary>NT AUTHORITY\LOCAL SERVICE.</summary>
        public const string LocalService = "S-1-5-19";

        /// <summary>NT AUTHORITY\NETWORK SERVICE.</summary>
        public const string NetworkService = "S-1-5-20";

        /// <summary>ALL APPLICATION PACKAGES and every app-container SID.</summary>
        public const string AppPackage = "S-1-15-2-*";
    }
}
