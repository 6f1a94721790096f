namespace PermissionsReporter.Strings
{
    /// <summary>
    /// Localizable strings for the compare-reports view.
    ///
    /// Source of truth: <c>Strings\CompareReportsStrings.resx</c>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StronglyTypedResourceBuilder", "1.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static class CompareReportsStrings {

        private static global::System.Resources.ResourceManager _resourceMan;

        private static global::System.Globalization.CultureInfo _resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return _resourceMan ?? (_resourceMan = new global::System.Resources.ResourceManager("PermissionsReporter.Strings.CompareReportsStrings", typeof(CompareReportsStrings).Assembly));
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

        public static string IntroDescription { get { return L("IntroDescription"); } }

        public static string SourceReportLabel { get { return L("SourceReportLabel"); } }

        public static string SourceReportWatermark { get { return L("SourceReportWatermark"); } }

        public static string CompareToHeader { get { return L("CompareToHeader"); } }

        public static string TargetReportLabel { get { return L("TargetReportLabel"); } }

        public static string TargetReportWatermark { get { return L("TargetReportWatermark"); } }

        public static string UseCurrentLabel { get { return L("UseCurrentLabel"); } }

        public static string ImportingBusyText { get { return L("ImportingBusyText"); } }

        public static string SelectSourceHeader { get { return L("SelectSourceHeader"); } }

        public static string SelectTargetHeader { get { return L("SelectTargetHeader"); } }

        public static string ComparisonOptionsHeader { get { return L("ComparisonOptionsHeader"); } }

        public static string CompareAllRootsLabel { get { return L("CompareAllRootsLabel"); } }

        public static string DifferencesOnlyLabel { get { return L("DifferencesOnlyLabel"); } }

        public static string GroupMembershipLabel { get { return L("GroupMembershipLabel"); } }

        public static string NoteLabel { get { return L("NoteLabel"); } }

        public static string PathSelectionNote { get { return L("PathSelectionNote"); } }

        public static string ComparingBusyText { get { return L("ComparingBusyText"); } }

        public static string NoItemsText { get { return L("NoItemsText"); } }

        public static string ChangeTypeColumnHeader { get { return L("ChangeTypeColumnHeader"); } }

        public static string ComparisonStatsHeader { get { return L("ComparisonStatsHeader"); } }

        public static string CountColumnHeader { get { return L("CountColumnHeader"); } }

        public static string ExportToExcelLabel { get { return L("ExportToExcelLabel"); } }

        public static string ExportToCsvLabel { get { return L("ExportToCsvLabel"); } }

        public static string WrapDescriptionLabel { get { return L("WrapDescriptionLabel"); } }

        public static string DefaultExportFileName { get { return L("DefaultExportFileName"); } }

        public static string ExcelWorksheetName { get { return L("ExcelWorksheetName"); } }

        public static string PathColumnHeader { get { return L("PathColumnHeader"); } }

        public static string DescriptionColumnHeader { get { return L("DescriptionColumnHeader"); } }

        public static string TotalResultsLabel { get { return L("TotalResultsLabel"); } }

        public static string XmlFileFilter { get { return L("XmlFileFilter"); } }
    }
}
