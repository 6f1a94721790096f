namespace PermissionsReporter.CoreStd.Utility;

using CommonStrings = PermissionsReporter.Strings.CommonStrings;

/// <summary>
/// Fixed program-wide names: the product name, file-dialog filters, template file names, report
/// dividers, theme resource keys, messenger tags and the command-line switches the scheduled task
/// writes. The maker's web address is not part of the source, so the site links use a reserved
/// placeholder domain.
/// </summary>
public static class GlobalStrings
{
    public const string ApplicationName = "PermissionsReporter";
    public const string CompanyName = ApplicationName;

    public static string ApplicationNameWithVersion =>
        ApplicationName + " " + (typeof(GlobalStrings).Assembly.GetName().Version?.ToString(3) ?? string.Empty);

    /// <summary>The running program's file, which scheduled tasks start.</summary>
    public static string AppExePath => Environment.ProcessPath ?? string.Empty;

    public const string ProductWebsite = "https://www.example.com/";
    public const string ProductWebsiteNoProtocol = "www.example.com";
    public const string HOME_PAGE = ProductWebsite;
    public const string ProductWebsiteDownload = ProductWebsite + "download";
    public const string ProductWebsiteBuyNow = ProductWebsite + "buy";
    public const string ProductWebsiteFeaturesPrices = ProductWebsite + "features";
    public const string ProductWebsiteUpgradeLicense = ProductWebsite + "upgrade";
    /// <summary>Help link id of the scheduled-task page, for HelpLauncher.OpenHelpLink.</summary>
    public const string HelpTwigUrl_ScheduledTask = "IdScheduledTask";

    public const string ConfigFileDefaultExtension = "xml";
    public const string XmlFileFilter = "XML (*.xml)|*.xml|*.*|*.*";
    public const string ProjectFileFilter = "Project (*.psp)|*.psp|*.*|*.*";
    public const string CsvFileFilter = "CSV (*.csv)|*.csv|*.*|*.*";
    public const string ExcelFileFilter = "Excel (*.xlsx)|*.xlsx|*.*|*.*";
    public const string PdfFileFilter = "PDF (*.pdf)|*.pdf|*.*|*.*";
    public const string HtmlFileFilter = "HTML (*.html;*.htm)|*.html;*.htm|*.*|*.*";
    public const string JsonFileFilter = "JSON (*.json;*.jsonl)|*.json;*.jsonl|*.*|*.*";

    public const string HtmlHeaderFileName = "header.html";
    public const string HtmlFooterFileName = "footer.html";

    public const string ReportDivider = "================================================================";
    public const string HeaderDivider = " - ";
    public const string ColumnDivider = " | ";
    public const string ColumnDividerAlt = "-+-";

    public static string NoItemsText => CommonStrings.NoItemsText;
    public static string Unknown => CommonStrings.Unknown;
    public static string NotSet => CommonStrings.NotSet;
    public static string Inherited => CommonStrings.Inherited;
    public static string NonInherited => CommonStrings.NonInherited;
    public static string Allow => CommonStrings.Allow;
    public static string Deny => CommonStrings.Deny;

    public static string OperationLoadFailed => CommonStrings.Error + ": ";
    public static string OperationSaveFailed => CommonStrings.Error + ": ";

    /// <summary>Messenger tags (TaggedValue) shared by sender and listeners.</summary>
    public static string MessageSettingsChanged => ResourceStringLoader.GetString(401135678);
    public static string RequestWindowCloseMessageString => ResourceStringLoader.GetString(401198786);

    /// <summary>Theme resource keys that ThemeBrushes looks up.</summary>
    public const string AccentSecondaryColorBrush = nameof(AccentSecondaryColorBrush);
    public const string AccentTertiaryColorBrush = nameof(AccentTertiaryColorBrush);
    public const string StateSuccessColorBrush = nameof(StateSuccessColorBrush);
    public const string StateWarningColorBrush = nameof(StateWarningColorBrush);
    public const string TextContentPrimaryColorBrush = nameof(TextContentPrimaryColorBrush);
    public const string TextContentSecondaryColorBrush = nameof(TextContentSecondaryColorBrush);
    public const string TextContentTertiaryColorBrush = nameof(TextContentTertiaryColorBrush);
    public const string TextContentInverseColorBrush = nameof(TextContentInverseColorBrush);
    public const string TextContentElevatedColorBrush = nameof(TextContentElevatedColorBrush);
    public const string BackgroundSecondaryColorBrush = nameof(BackgroundSecondaryColorBrush);
    public const string BackgroundTertiaryColorBrush = nameof(BackgroundTertiaryColorBrush);

    public static class Common
    {
        /// <summary>The attachment-type value that asks for separate files instead of a zip.</summary>
        public static string NoString => ResourceStringLoader.GetString(401144598);

        /// <summary>Separates several export paths in one option, as CommandRunner splits them.</summary>
        public const string ExportPathsSeparator = ";";
    }

    /// <summary>
    /// The switches a scheduled task's action is built from. Each carries its own leading space,
    /// prefix and, for options with a value, the colon; CommandLineParser.TryGetOption also takes
    /// them in this form. The names are the ones CommandRunner reads.
    /// </summary>
    public static class CommandLineSwitches
    {
        public static string ProjStart => " /" + ResourceStringLoader.GetString(401143302) + ":";
        public static string ExportFile => " /" + ResourceStringLoader.GetString(401143518) + ":";
        public static string ExportConfig => " /" + ResourceStringLoader.GetString(401143501) + ":";
        public const string Email = " /sendEmailAddress:";
        public const string EmailSubject = " /emailSubject:";
        public const string CompressAttachment = " /attachmentType:zip";
        public static string NoCompressAttachment => " /attachmentType:" + Common.NoString;
        public static string SaveErrors => " /" + ResourceStringLoader.GetString(401143468) + ":";
        public static string SaveOccurrences => " /" + ResourceStringLoader.GetString(401143098);
        public static string PurgeFiles => " /" + ResourceStringLoader.GetString(401143150) + ":";
        public static string AppendDateTime => " /" + ResourceStringLoader.GetString(401143109);
    }
}
