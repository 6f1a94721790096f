namespace PermissionsReporter.Strings {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class ReportFilterStrings {
        
        private static global::System.Resources.ResourceManager _resourceMan;
        
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(_resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.ReportFilterStrings", typeof(ReportFilterStrings).Assembly);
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
        public static string PermissionsHiddenLabel => L("PermissionsHiddenLabel");
        public static string VisibleCountStringFormat => L("VisibleCountStringFormat");
        public static string WindowStayOpenHint => L("WindowStayOpenHint");
        public static string ApplyFilterTooltip => L("ApplyFilterTooltip");
        public static string ClearPostScanFilterTooltip => L("ClearPostScanFilterTooltip");
        public static string ClearPostScanFilterMenuHeader => L("ClearPostScanFilterMenuHeader");
        public static string ClearPostScanFilterMenuDesc => L("ClearPostScanFilterMenuDesc");
        public static string ResetPostScanFilterMenuHeader => L("ResetPostScanFilterMenuHeader");
        public static string ResetPostScanFilterMenuDesc => L("ResetPostScanFilterMenuDesc");
        public static string QuickFiltersTooltip => L("QuickFiltersTooltip");
        public static string QuickLabel => L("QuickLabel");
        public static string ChooseQuickFilterHeader => L("ChooseQuickFilterHeader");
        public static string QuickFilterReplaceHint => L("QuickFilterReplaceHint");
        public static string QuickFilterAccountHint => L("QuickFilterAccountHint");
        public static string SaveFilterTooltip => L("SaveFilterTooltip");
        public static string LoadFilterTooltip => L("LoadFilterTooltip");
        public static string LoadLabel => L("LoadLabel");
        public static string NoHistoryItemsText => L("NoHistoryItemsText");
        public static string OptionsTooltip => L("OptionsTooltip");
        public static string ClearOnCloseOption => L("ClearOnCloseOption");
        public static string KeepOnTopOption => L("KeepOnTopOption");
        public static string HelpTooltip => L("HelpTooltip");
        public static string AddConditionMenuHeader => L("AddConditionMenuHeader");
        public static string AddGroupMenuHeader => L("AddGroupMenuHeader");
        public static string AddNestedGroupMenuHeader => L("AddNestedGroupMenuHeader");
        public static string RemoveGroupTooltip => L("RemoveGroupTooltip");
        public static string BooleanIsEqualToLabel => L("BooleanIsEqualToLabel");
        public static string BooleanTrueItem => L("BooleanTrueItem");
        public static string BooleanFalseItem => L("BooleanFalseItem");
        public static string FolderPermissionsListAccountWatermark => L("FolderPermissionsListAccountWatermark");
        public static string PermsMatchIsEqualToLabel => L("PermsMatchIsEqualToLabel");
        public static string PermsMatchTrueItem => L("PermsMatchTrueItem");
        public static string PermsMatchFalseItem => L("PermsMatchFalseItem");
        public static string PermsMatchAttributesHeader => L("PermsMatchAttributesHeader");
        public static string PermsMatchScopeLabel => L("PermsMatchScopeLabel");
        public static string PermsMatchTypeLabel => L("PermsMatchTypeLabel");
        public static string PermsMatchRightsLabel => L("PermsMatchRightsLabel");
        public static string PermsMatchInheritanceLabel => L("PermsMatchInheritanceLabel");
        public static string PermsMatchSidLabel => L("PermsMatchSidLabel");
        public static string PermsMatchInheritedOnlyLabel => L("PermsMatchInheritedOnlyLabel");
        public static string PermsMatchInheritedOnlyTooltip => L("PermsMatchInheritedOnlyTooltip");
    }
}
