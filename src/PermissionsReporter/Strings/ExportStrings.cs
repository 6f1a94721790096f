namespace PermissionsReporter.Strings;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Provides strongly-typed access to the EXPORT resource file.
/// </summary>
[GeneratedCode("StronglyTypedResourceBuilder", "1.0.0.0")]
[DebuggerNonUserCode]
public static class ExportStrings
{
    private static ResourceManager? _resourceMan;
    private static CultureInfo? _resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public static ResourceManager ResourceManager => _resourceMan ??= new ResourceManager(ResourceStringLoader.GetString(401105029), typeof(ExportStrings).Assembly);

    /// <summary>
    /// Gets or sets the culture, overriding the thread's current UI culture.
    /// </summary>
    public static CultureInfo? Culture
    {
        get => _resourceCulture;
        set => _resourceCulture = value;
    }

    // We provide null-safe wrappers around ResourceManager.GetString to avoid CS8603
    // warnings since the generated Designer.cs returns null.
    private static string L(string key) => ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;

    // --- Export view. ---
    public static string ViewTitle => L(ResourceStringLoader.GetString(401123711));
    public static string ExportingBusyText => L(ResourceStringLoader.GetString(401108831));
    public static string RenderingPdfLabel => L(ResourceStringLoader.GetString(401108791));
    public static string SaveConfigLabel => L(ResourceStringLoader.GetString(401108783));
    public static string LoadConfigLabel => L(ResourceStringLoader.GetString(401108741));
    public static string XmlFormatLabel => L(ResourceStringLoader.GetString(401108979));
    public static string HtmlFormatLabel => L(ResourceStringLoader.GetString(401108974));
    public static string ExcelFormatLabel => L(ResourceStringLoader.GetString(401108932));
    public static string PdfFormatLabel => L(ResourceStringLoader.GetString(401108925));
    public static string CsvFormatLabel => L(ResourceStringLoader.GetString(401108904));
    public static string JsonFormatLabel => L(ResourceStringLoader.GetString(401108871));
    public static string EditHtmlTemplatesLink => L(ResourceStringLoader.GetString(401108605));
    public static string ReportDataHeader => L(ResourceStringLoader.GetString(401108561));
    public static string XmlAutoIncludeAllNote => L(ResourceStringLoader.GetString(401108558));
    public static string IncludeSummarySheetLabel => L(ResourceStringLoader.GetString(401108514));
    public static string PdfPageSetupLabel => L(ResourceStringLoader.GetString(401108483));
    public static string PortraitLabel => L(ResourceStringLoader.GetString(401108731));
    public static string LandscapeLabel => L(ResourceStringLoader.GetString(401108695));
    public static string PageFooterLabel => L(ResourceStringLoader.GetString(401108674));
    public static string MembersCountFormat => L(ResourceStringLoader.GetString(401108664));
    public static string TreeFilterPlaceholder => L(ResourceStringLoader.GetString(401108627));
    public static string ExpandAllLabel => L(ResourceStringLoader.GetString(401108343));
    public static string CollapseAllLabel => L(ResourceStringLoader.GetString(401108322));
    public static string NoMatchesLabel => L(ResourceStringLoader.GetString(401108315));
    public static string TooManyMatchesLabel => L(ResourceStringLoader.GetString(401108278));
    public static string PageOfFormat => L(ResourceStringLoader.GetString(401108264));
    public static string JsRequiredNote => L(ResourceStringLoader.GetString(401108229));
    public static string IncludeFolderDataLabel => L(ResourceStringLoader.GetString(401108464));
    public static string CollapsibleTreeLabel => L(ResourceStringLoader.GetString(401108439));
    public static string FlatTableLabel => L(ResourceStringLoader.GetString(401108424));
    public static string IncludeGroupMembersInPermissionsLabel => L(ResourceStringLoader.GetString(401108391));
    public static string IncludeFolderMetricsLabel => L(ResourceStringLoader.GetString(401108363));
    public static string IncludeFileDataLabel => L(ResourceStringLoader.GetString(401108075));
    public static string IncludeDiffPermissionsLabel => L(ResourceStringLoader.GetString(401108044));
    public static string IncludeOverexposedLabel => L(ResourceStringLoader.GetString(401108014));
    public static string IncludeFileMetricsLabel => L(ResourceStringLoader.GetString(401107980));
    public static string IncludeOwnerDataLabel => L(ResourceStringLoader.GetString(401108194));
    public static string IncludeShareDataLabel => L(ResourceStringLoader.GetString(401108166));
    public static string IncludeShareMetricsLabel => L(ResourceStringLoader.GetString(401108154));
    public static string IncludePrincipalsLabel => L(ResourceStringLoader.GetString(401108123));
    public static string GroupMembersLabel => L(ResourceStringLoader.GetString(401107838));
    public static string ExtendedDetailsLabel => L(ResourceStringLoader.GetString(401107798));
    public static string MemberOfLabel => L(ResourceStringLoader.GetString(401107787));
    public static string StatisticsLabel => L(ResourceStringLoader.GetString(401107751));
    public static string NestedMembersLabel => L(ResourceStringLoader.GetString(401107741));
    public static string EmptyGroupsLabel => L(ResourceStringLoader.GetString(401107956));
    public static string IncludeEventLogLabel => L(ResourceStringLoader.GetString(401107949));
    public static string ColumnSelectionHeader => L(ResourceStringLoader.GetString(401107910));
    public static string FolderColumnsHeader => L(ResourceStringLoader.GetString(401107898));
    public static string FileColumnsHeader => L(ResourceStringLoader.GetString(401107868));
    public static string ShareColumnsHeader => L(ResourceStringLoader.GetString(401107572));
    public static string OwnerColumnsHeader => L(ResourceStringLoader.GetString(401107567));
    public static string GeneralOptionsHeader => L(ResourceStringLoader.GetString(401107526));
    public static string CsvSemicolonLabel => L(ResourceStringLoader.GetString(401107515));
    public static string PromptOpenFileLabel => L(ResourceStringLoader.GetString(401107475));
    public static string HelpFormatChoiceLink => L(ResourceStringLoader.GetString(401107701));
    public static string FolderPermissionsSection => L(ResourceStringLoader.GetString(401107694));
    public static string FilePermissionsSection => L(ResourceStringLoader.GetString(401107663));
    public static string FileOwnersSection => L(ResourceStringLoader.GetString(401107618));
    public static string SharesReportSection => L(ResourceStringLoader.GetString(401107610));
    public static string GroupMembersSection => L(ResourceStringLoader.GetString(401107324));
    public static string PrincipalsReportSection => L(ResourceStringLoader.GetString(401107286));
    public static string EventLogSection => L(ResourceStringLoader.GetString(401107252));
    public static string SummarySection => L(ResourceStringLoader.GetString(401107234));
    public static string ReportContentsLabel => L(ResourceStringLoader.GetString(401107225));
    public static string EventLogDateHeader => L(ResourceStringLoader.GetString(401107443));
    public static string EventLogSeverityHeader => L(ResourceStringLoader.GetString(401107434));
    public static string EventLogMessageHeader => L(ResourceStringLoader.GetString(401107401));
    public static string EventLogPathHeader => L(ResourceStringLoader.GetString(401107373));
    public static string StatisticsHeaderColon => L(ResourceStringLoader.GetString(401107332));
    public static string LegendAllow => L(ResourceStringLoader.GetString(401107064));
    public static string LegendDeny => L(ResourceStringLoader.GetString(401107050));
    public static string ProjectPathsLabel => L(ResourceStringLoader.GetString(401107013));
    public static string ExcludedPathsLabel => L(ResourceStringLoader.GetString(401107005));
    public static string FilterStatusLabel => L(ResourceStringLoader.GetString(401106964));
    public static string ReportCreatedLabel => L(ResourceStringLoader.GetString(401106956));
    public static string WorksheetDescription => L(ResourceStringLoader.GetString(401107175));
    public static string AllPrincipalsHeader => L(ResourceStringLoader.GetString(401107160));
    public static string MembersHeader => L(ResourceStringLoader.GetString(401107122));
    public static string MemberOfHeader => L(ResourceStringLoader.GetString(401107118));
    public static string AccountNameColumn => L(ResourceStringLoader.GetString(401107077));
    public static string DisplayNameColumn => L(ResourceStringLoader.GetString(401102717));
    public static string AccountTypeColumn => L(ResourceStringLoader.GetString(401102677));
    public static string MembersColumn => L(ResourceStringLoader.GetString(401102669));
    public static string MemberOfColumn => L(ResourceStringLoader.GetString(401102649));
    public static string DepartmentColumn => L(ResourceStringLoader.GetString(401102612));
    public static string TitleColumn => L(ResourceStringLoader.GetString(401102605));
    public static string ManagerColumn => L(ResourceStringLoader.GetString(401102847));
    public static string CreatedColumn => L(ResourceStringLoader.GetString(401102827));
    public static string NestedColumn => L(ResourceStringLoader.GetString(401102791));
    public static string ParentGroupColumn => L(ResourceStringLoader.GetString(401102768));
    public static string GroupNameColumn => L(ResourceStringLoader.GetString(401102760));

    // --- Format descriptions. ---
    public static string XmlFormatDescription => L(ResourceStringLoader.GetString(401102726));
    public static string HtmlFormatDescription => L(ResourceStringLoader.GetString(401102459));
    public static string ExcelFormatDescription => L(ResourceStringLoader.GetString(401102431));
    public static string PdfFormatDescription => L(ResourceStringLoader.GetString(401102386));
    public static string CsvFormatDescription => L(ResourceStringLoader.GetString(401102359));
    public static string JsonFormatDescription => L(ResourceStringLoader.GetString(401102344));

    // --- Scalability notes. ---
    public static string XmlScalabilityNote => L(ResourceStringLoader.GetString(401102572));
    public static string HtmlScalabilityNote => L(ResourceStringLoader.GetString(401102535));
    public static string ExcelScalabilityNote => L(ResourceStringLoader.GetString(401102521));
    public static string PdfScalabilityNote => L(ResourceStringLoader.GetString(401102482));
    public static string CsvScalabilityNote => L(ResourceStringLoader.GetString(401102197));
    public static string JsonScalabilityNote => L(ResourceStringLoader.GetString(401102188));
    public static string TotalResultsLabel => L(ResourceStringLoader.GetString(401117231));
    public static string ExportCompleteTitle => L(ResourceStringLoader.GetString(401102150));
    public static string ExportCompleteInstruction => L(ResourceStringLoader.GetString(401102136));
    public static string OpenExportedFilePrompt => L(ResourceStringLoader.GetString(401102104));
}
