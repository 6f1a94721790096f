namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Reusable labels and short status strings shared across the UI.
    ///
    /// Source of truth: <c>Strings\CommonStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class CommonStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.CommonStrings", typeof(CommonStrings).Assembly));
            }
        }

        public static global::System.Globalization.CultureInfo Culture {
            get { return _resourceCulture; }
            set { _resourceCulture = value; }
        }

        private static string L(string key) {
            return ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;
        }

        public static string OK { get { return L("OK"); } }

        public static string Cancel { get { return L("Cancel"); } }

        public static string Close { get { return L("Close"); } }

        public static string Yes { get { return L("Yes"); } }

        public static string No { get { return L("No"); } }

        public static string Apply { get { return L("Apply"); } }

        public static string Save { get { return L("Save"); } }

        public static string SaveAs { get { return L("SaveAs"); } }

        public static string Open { get { return L("Open"); } }

        public static string New { get { return L("New"); } }

        public static string Add { get { return L("Add"); } }

        public static string Edit { get { return L("Edit"); } }

        public static string Remove { get { return L("Remove"); } }

        public static string Delete { get { return L("Delete"); } }

        public static string Copy { get { return L("Copy"); } }

        public static string Cut { get { return L("Cut"); } }

        public static string Paste { get { return L("Paste"); } }

        public static string Clear { get { return L("Clear"); } }

        public static string Reset { get { return L("Reset"); } }

        public static string Refresh { get { return L("Refresh"); } }

        public static string Retry { get { return L("Retry"); } }

        public static string Help { get { return L("Help"); } }

        public static string Settings { get { return L("Settings"); } }

        public static string Options { get { return L("Options"); } }

        public static string Preferences { get { return L("Preferences"); } }

        public static string Browse { get { return L("Browse"); } }

        public static string Search { get { return L("Search"); } }

        public static string Filter { get { return L("Filter"); } }

        public static string Export { get { return L("Export"); } }

        public static string Import { get { return L("Import"); } }

        public static string Run { get { return L("Run"); } }

        public static string Stop { get { return L("Stop"); } }

        public static string Pause { get { return L("Pause"); } }

        public static string Continue { get { return L("Continue"); } }

        public static string Next { get { return L("Next"); } }

        public static string Previous { get { return L("Previous"); } }

        public static string Back { get { return L("Back"); } }

        public static string Finish { get { return L("Finish"); } }

        public static string Done { get { return L("Done"); } }

        public static string Loading { get { return L("Loading"); } }

        public static string PleaseWait { get { return L("PleaseWait"); } }

        public static string Ready { get { return L("Ready"); } }

        public static string Error { get { return L("Error"); } }

        public static string Warning { get { return L("Warning"); } }

        public static string Info { get { return L("Info"); } }

        public static string Confirm { get { return L("Confirm"); } }

        public static string Prompt { get { return L("Prompt"); } }

        public static string Name { get { return L("Name"); } }

        public static string Type { get { return L("Type"); } }

        public static string Description { get { return L("Description"); } }

        public static string Status { get { return L("Status"); } }

        public static string Details { get { return L("Details"); } }

        public static string Username { get { return L("Username"); } }

        public static string CredentialSecret { get { return L("CredentialSecret"); } }

        public static string Never { get { return L("Never"); } }

        public static string Always { get { return L("Always"); } }

        public static string Enabled { get { return L("Enabled"); } }

        public static string Disabled { get { return L("Disabled"); } }

        public static string None { get { return L("None"); } }

        public static string All { get { return L("All"); } }

        public static string File { get { return L("File"); } }

        public static string Folder { get { return L("Folder"); } }

        public static string Path { get { return L("Path"); } }

        public static string Files { get { return L("Files"); } }

        public static string Folders { get { return L("Folders"); } }

        public static string User { get { return L("User"); } }

        public static string Group { get { return L("Group"); } }

        public static string Computer { get { return L("Computer"); } }

        public static string Domain { get { return L("Domain"); } }

        public static string Unknown { get { return L("Unknown"); } }

        public static string DontShowAgain { get { return L("DontShowAgain"); } }

        public static string UnsavedChanges { get { return L("UnsavedChanges"); } }

        public static string Inherited { get { return L("Inherited"); } }

        public static string NonInherited { get { return L("NonInherited"); } }

        public static string PathLabel { get { return L("PathLabel"); } }

        public static string OwnerLabel { get { return L("OwnerLabel"); } }

        public static string ModifiedLabel { get { return L("ModifiedLabel"); } }

        public static string InheritanceLabel { get { return L("InheritanceLabel"); } }

        public static string FullPathLabel { get { return L("FullPathLabel"); } }

        public static string FolderLabel { get { return L("FolderLabel"); } }

        public static string Count { get { return L("Count"); } }

        public static string OverExposedLabel { get { return L("OverExposedLabel"); } }

        public static string Allow { get { return L("Allow"); } }

        public static string Deny { get { return L("Deny"); } }

        public static string UsersPlural { get { return L("UsersPlural"); } }

        public static string UnknownParenthesised { get { return L("UnknownParenthesised"); } }

        public static string PercentageColumn { get { return L("PercentageColumn"); } }

        public static string NotSet { get { return L("NotSet"); } }

        public static string NoItemsText { get { return L("NoItemsText"); } }

        public static string AccessTypeLabel { get { return L("AccessTypeLabel"); } }

        public static string ParentGroupLabelPrefix { get { return L("ParentGroupLabelPrefix"); } }

        public static string MemberIndentPrefix { get { return L("MemberIndentPrefix"); } }

        public static string FileSystemRightsFullControlValue { get { return L("FileSystemRightsFullControlValue"); } }

        public static string FileSystemRightsModifyValue { get { return L("FileSystemRightsModifyValue"); } }

        public static string FileSystemRightsModifyValue1 { get { return L("FileSystemRightsModifyValue1"); } }

        public static string FileSystemRightsModifyValue2 { get { return L("FileSystemRightsModifyValue2"); } }

        public static string FileSystemRightsReadAndExecuteValue { get { return L("FileSystemRightsReadAndExecuteValue"); } }

        public static string FileSystemRightsCommonRead { get { return L("FileSystemRightsCommonRead"); } }

        public static string FileSystemRightsReadValue { get { return L("FileSystemRightsReadValue"); } }

        public static string FileSystemRightsWriteValue { get { return L("FileSystemRightsWriteValue"); } }

        public static string FileSystemRightsListFolderValue { get { return L("FileSystemRightsListFolderValue"); } }

        public static string FileSystemRightsListFolderValue2 { get { return L("FileSystemRightsListFolderValue2"); } }

        public static string FileSystemRightsSpecialValue { get { return L("FileSystemRightsSpecialValue"); } }

        public static string FileSystemRightsSpecialValue2 { get { return L("FileSystemRightsSpecialValue2"); } }

        public static string FileSystemRightsExecuteFileValue { get { return L("FileSystemRightsExecuteFileValue"); } }

        public static string FileSystemRightsListDirectoryValue { get { return L("FileSystemRightsListDirectoryValue"); } }

        public static string FileSystemRightsReadAttributesValue { get { return L("FileSystemRightsReadAttributesValue"); } }

        public static string FileSystemRightsReadAttributesValue2 { get { return L("FileSystemRightsReadAttributesValue2"); } }

        public static string FileSystemRightsReadExtendedAttributes3Value { get { return L("FileSystemRightsReadExtendedAttributes3Value"); } }

        public static string FileSystemRightsReadExtendedAttributesValue { get { return L("FileSystemRightsReadExtendedAttributesValue"); } }

        public static string FileSystemRightsCreateFilesValue { get { return L("FileSystemRightsCreateFilesValue"); } }

        public static string FileSystemRightsAppendDataValue { get { return L("FileSystemRightsAppendDataValue"); } }

        public static string FileSystemRightsAppendDataValue2 { get { return L("FileSystemRightsAppendDataValue2"); } }

        public static string FileSystemRightsWriteAttributes1Value { get { return L("FileSystemRightsWriteAttributes1Value"); } }

        public static string FileSystemRightsWriteAttributes2Value { get { return L("FileSystemRightsWriteAttributes2Value"); } }

        public static string FileSystemRightsWriteExtendedAttributes1Value { get { return L("FileSystemRightsWriteExtendedAttributes1Value"); } }

        public static string FileSystemRightsWriteExtendedAttributes2Value { get { return L("FileSystemRightsWriteExtendedAttributes2Value"); } }

        public static string FileSystemRightsDeleteSubdirectoriesAndFilesValue { get { return L("FileSystemRightsDeleteSubdirectoriesAndFilesValue"); } }

        public static string FileSystemRightsChildrenDeleteValue { get { return L("FileSystemRightsChildrenDeleteValue"); } }

        public static string FileSystemRightsDeleteValue { get { return L("FileSystemRightsDeleteValue"); } }

        public static string FileSystemRightsSelfDeleteValue { get { return L("FileSystemRightsSelfDeleteValue"); } }

        public static string FileSystemRightsReadPermissions { get { return L("FileSystemRightsReadPermissions"); } }

        public static string FileSystemRightsChangePermissionsValue { get { return L("FileSystemRightsChangePermissionsValue"); } }

        public static string FileSystemRightsChangePermissionsValue2 { get { return L("FileSystemRightsChangePermissionsValue2"); } }

        public static string FileSystemRightsTakeOwnershipValue { get { return L("FileSystemRightsTakeOwnershipValue"); } }

        public static string FileSystemRightsTakeOwnershipValue2 { get { return L("FileSystemRightsTakeOwnershipValue2"); } }
    }
}
