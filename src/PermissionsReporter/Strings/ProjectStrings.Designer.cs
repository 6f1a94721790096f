namespace PermissionsReporter.Strings {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class ProjectStrings {
        
        private static global::System.Resources.ResourceManager _resourceMan;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(_resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.ProjectStrings", typeof(ProjectStrings).Assembly);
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

        public static string FilePermsGeneralSettingsHeader => L("FilePermsGeneralSettingsHeader");
        public static string FilePermsEnableLabel => L("FilePermsEnableLabel");
        public static string FilePermsExcludeSystemFilesFromReportLabel => L("FilePermsExcludeSystemFilesFromReportLabel");
        public static string FilePermsMaxEntriesLabel => L("FilePermsMaxEntriesLabel");
        public static string FilePermsUnlimitedHint => L("FilePermsUnlimitedHint");
        public static string FilePermsIncludeHeader => L("FilePermsIncludeHeader");
        public static string FilePermsNotInheritingLabel => L("FilePermsNotInheritingLabel");
        public static string FilePermsOverexposedLabel => L("FilePermsOverexposedLabel");
        public static string FilePermsConfigureGroupsThresholdsLabel => L("FilePermsConfigureGroupsThresholdsLabel");
        public static string FilePermsSelectGroupsThresholdsHint => L("FilePermsSelectGroupsThresholdsHint");
        public static string FilePermsNotOnParentBegin => L("FilePermsNotOnParentBegin");
        public static string FilePermsNotOnParentItalic => L("FilePermsNotOnParentItalic");
        public static string FilePermsParentFolderSuffix => L("FilePermsParentFolderSuffix");
        public static string FilePermsOnlyOnParentBegin => L("FilePermsOnlyOnParentBegin");
        public static string FilePermsOnlyOnParentItalic => L("FilePermsOnlyOnParentItalic");
        public static string FilePermsCompareByLabel => L("FilePermsCompareByLabel");
        public static string FilePermsCompareByTypeLabel => L("FilePermsCompareByTypeLabel");
        public static string FilePermsCompareByInheritedLabel => L("FilePermsCompareByInheritedLabel");
        public static string FilePermsCompareByRightsLabel => L("FilePermsCompareByRightsLabel");
        public static string FilePermsTrackDiffsLabel => L("FilePermsTrackDiffsLabel");
        public static string FilePermsFileAttrExclusionsHeader => L("FilePermsFileAttrExclusionsHeader");
        public static string FilePermsExcludeSystemFilesLabel => L("FilePermsExcludeSystemFilesLabel");
        public static string FilePermsExcludeHiddenFilesLabel => L("FilePermsExcludeHiddenFilesLabel");
        public static string FilePermsExcludeTempFilesLabel => L("FilePermsExcludeTempFilesLabel");
        public static string FilePermsFileExclusionPatternsHeader => L("FilePermsFileExclusionPatternsHeader");
        public static string FilePermsExcludeByPatternLabel => L("FilePermsExcludeByPatternLabel");
        public static string FilePermsPatternsHintLabel => L("FilePermsPatternsHintLabel");
        public static string FilePermsPatternsExamplesWatermark => L("FilePermsPatternsExamplesWatermark");
        public static string FilePermsRestoreDefaultsLabel => L("FilePermsRestoreDefaultsLabel");
        public static string FilePermsExtensionsConfiguredSuffix => L("FilePermsExtensionsConfiguredSuffix");
        public static string TabIncludedPaths => L("TabIncludedPaths");
        public static string TabExcludedPaths => L("TabExcludedPaths");
        public static string TabExcludedPrincipals => L("TabExcludedPrincipals");
        public static string TabFilePermissionsReport => L("TabFilePermissionsReport");
        public static string TabFileOwnersReport => L("TabFileOwnersReport");
        public static string TabSharePermissionsReport => L("TabSharePermissionsReport");
        public static string TabGroupMemberExtraction => L("TabGroupMemberExtraction");
        public static string TabScanFilter => L("TabScanFilter");
        public static string TabAuthentication => L("TabAuthentication");
        public static string AuthWindowsImpersonationHeader => L("AuthWindowsImpersonationHeader");
        public static string AuthUseCredentialsLabel => L("AuthUseCredentialsLabel");
        public static string AuthAccountNameLabel => L("AuthAccountNameLabel");
        public static string AuthPasswordLabel => L("AuthPasswordLabel");
        public static string AuthImpersonateOutboundLabel => L("AuthImpersonateOutboundLabel");
        public static string AuthTestButton => L("AuthTestButton");
        public static string AuthImpersonationNote => L("AuthImpersonationNote");
        public static string AuthNetworkAuthHeader => L("AuthNetworkAuthHeader");
        public static string AuthNetworkUserWatermark => L("AuthNetworkUserWatermark");
        public static string AuthNetworkAuthNote => L("AuthNetworkAuthNote");
        public static string ExcludedPathsExcludeSystemFoldersLabel => L("ExcludedPathsExcludeSystemFoldersLabel");
        public static string ExcludedPathsExcludeMountPointsLabel => L("ExcludedPathsExcludeMountPointsLabel");
        public static string ExcludedPathsExcludeDfsLabel => L("ExcludedPathsExcludeDfsLabel");
        public static string ExcludedPathsExcludeOfflineLabel => L("ExcludedPathsExcludeOfflineLabel");
        public static string ExcludedPathsExcludeVirtualLabel => L("ExcludedPathsExcludeVirtualLabel");
        public static string ExcludedPathsShowInResultsLabel => L("ExcludedPathsShowInResultsLabel");
        public static string ExcludedPathsMaxDepthLabel => L("ExcludedPathsMaxDepthLabel");
        public static string ExcludedPathsAddExclusionLabel => L("ExcludedPathsAddExclusionLabel");
        public static string ExcludedPathsRemoveSelectedLabel => L("ExcludedPathsRemoveSelectedLabel");
        public static string ExcludedPathsEditExclusionLabel => L("ExcludedPathsEditExclusionLabel");
        public static string ExcludedPrincipalsExcludeSystemLabel => L("ExcludedPrincipalsExcludeSystemLabel");
        public static string ExcludedPrincipalsExcludeBuiltinAdminsLabel => L("ExcludedPrincipalsExcludeBuiltinAdminsLabel");
        public static string ExcludedPrincipalsExcludeCreatorLabel => L("ExcludedPrincipalsExcludeCreatorLabel");
        public static string ExcludedPrincipalsExcludeTrustedInstallerLabel => L("ExcludedPrincipalsExcludeTrustedInstallerLabel");
        public static string ExcludedPrincipalsExcludeServiceAccountsLabel => L("ExcludedPrincipalsExcludeServiceAccountsLabel");
        public static string ExcludedPrincipalsExcludeLocalNetworkLabel => L("ExcludedPrincipalsExcludeLocalNetworkLabel");
        public static string ExcludedPrincipalsExcludeAppPackagesLabel => L("ExcludedPrincipalsExcludeAppPackagesLabel");
        public static string ExcludedPrincipalsEnableAllLabel => L("ExcludedPrincipalsEnableAllLabel");
        public static string ExcludedPrincipalsDisableAllLabel => L("ExcludedPrincipalsDisableAllLabel");
        public static string ExcludedPrincipalsNoteLabel => L("ExcludedPrincipalsNoteLabel");
        public static string ExcludedPrincipalsNoteBody1 => L("ExcludedPrincipalsNoteBody1");
        public static string ExcludedPrincipalsNoteBody2 => L("ExcludedPrincipalsNoteBody2");
        public static string ExcludedPrincipalsScanFilterEmphasis => L("ExcludedPrincipalsScanFilterEmphasis");
        public static string ExcludedPrincipalsNoteBody3 => L("ExcludedPrincipalsNoteBody3");
        public static string FileOwnersEnableLabel => L("FileOwnersEnableLabel");
        public static string FileOwnersPreferCountMetricLabel => L("FileOwnersPreferCountMetricLabel");
        public static string FileOwnersGranularityLabel => L("FileOwnersGranularityLabel");
        public static string FileOwnersGranularityRangeHint => L("FileOwnersGranularityRangeHint");
        public static string GroupExtractionExtractMembersLabel => L("GroupExtractionExtractMembersLabel");
        public static string GroupExtractionNestedMembersLabel => L("GroupExtractionNestedMembersLabel");
        public static string GroupExtractionShowNestingLabel => L("GroupExtractionShowNestingLabel");
        public static string GroupExtractionPrimaryGroupTooltip => L("GroupExtractionPrimaryGroupTooltip");
        public static string GroupExtractionExpandPrimaryLabel => L("GroupExtractionExpandPrimaryLabel");
        public static string GroupExtractionExclusionsHeader => L("GroupExtractionExclusionsHeader");
        public static string GroupExtractionAddExclusionLabel => L("GroupExtractionAddExclusionLabel");
        public static string GroupExtractionRemoveSelectedLabel => L("GroupExtractionRemoveSelectedLabel");
        public static string GroupExtractionEnableAllLabel => L("GroupExtractionEnableAllLabel");
        public static string GroupExtractionDisableAllLabel => L("GroupExtractionDisableAllLabel");
        public static string GroupExtractionNoteLabel => L("GroupExtractionNoteLabel");
        public static string GroupExtractionNoteBody => L("GroupExtractionNoteBody");
        public static string IncludedPathsAddFolderLabel => L("IncludedPathsAddFolderLabel");
        public static string IncludedPathsRemoveLabel => L("IncludedPathsRemoveLabel");
        public static string IncludedPathsRemoveSelectedHighlightedMenuItem => L("IncludedPathsRemoveSelectedHighlightedMenuItem");
        public static string IncludedPathsRemoveCheckedEnabledMenuItem => L("IncludedPathsRemoveCheckedEnabledMenuItem");
        public static string IncludedPathsMoveUpTooltip => L("IncludedPathsMoveUpTooltip");
        public static string IncludedPathsMoveDownTooltip => L("IncludedPathsMoveDownTooltip");
        public static string IncludedPathsEnableAllLabel => L("IncludedPathsEnableAllLabel");
        public static string IncludedPathsDisableAllLabel => L("IncludedPathsDisableAllLabel");
        public static string IncludedPathsTipLabel => L("IncludedPathsTipLabel");
        public static string IncludedPathsTipBody => L("IncludedPathsTipBody");
        public static string ScanFilterEnableLabel => L("ScanFilterEnableLabel");
        public static string ScanFilterLoadLabel => L("ScanFilterLoadLabel");
        public static string ScanFilterSaveLabel => L("ScanFilterSaveLabel");
        public static string SharePermsIncludeHeader => L("SharePermsIncludeHeader");
        public static string SharePermsReportNothingLabel => L("SharePermsReportNothingLabel");
        public static string SharePermsReportAllSharesPerHostLabel => L("SharePermsReportAllSharesPerHostLabel");
        public static string SharePermsReportOnlySharesInFoldersLabel => L("SharePermsReportOnlySharesInFoldersLabel");
        public static string SharePermsReportSpecifiedHostsLabel => L("SharePermsReportSpecifiedHostsLabel");
        public static string SharePermsHostsWatermark => L("SharePermsHostsWatermark");
        public static string SharePermsReportSpecifiedDomainsLabel => L("SharePermsReportSpecifiedDomainsLabel");
        public static string SharePermsDomainsWatermark => L("SharePermsDomainsWatermark");
        public static string SharePermsOptionsHeader => L("SharePermsOptionsHeader");
        public static string SharePermsUseWmiLabel => L("SharePermsUseWmiLabel");
        public static string SharePermsNoteLabel => L("SharePermsNoteLabel");
        public static string SharePermsNoteBody => L("SharePermsNoteBody");
        public static string ShareScopeAllHosts => L("ShareScopeAllHosts");
        public static string ShareScopeProjectOnly => L("ShareScopeProjectOnly");
        public static string ShareScopeConfiguredHosts => L("ShareScopeConfiguredHosts");
        public static string ShareScopeConfiguredDomains => L("ShareScopeConfiguredDomains");
        public static string ShareReportDisabled => L("ShareReportDisabled");
        public static string PermsConditionGreaterThanParent => L("PermsConditionGreaterThanParent");
        public static string PermsConditionLessThanParent => L("PermsConditionLessThanParent");
        public static string PermsConditionNonInherited => L("PermsConditionNonInherited");
        public static string PermsConditionOverExposed => L("PermsConditionOverExposed");
        public static string FilePermissionsScopeFormat => L("FilePermissionsScopeFormat");
        public static string FilePermsMaxClauseUnlimitedFormat => L("FilePermsMaxClauseUnlimitedFormat");
        public static string FilePermsMaxClauseFormat => L("FilePermsMaxClauseFormat");
        public static string PermsConditionListOr => L("PermsConditionListOr");
        public static string FileReportDisabled => L("FileReportDisabled");
    }
}
