namespace Views;

/// <summary>
/// Name of the callback message that ExportReportViewModel sends when an export has finished; the
/// export window answers it with whether to open the exported file.
/// </summary>
public static class ExportResultMessage
{
    public static string ExportCompletionMessageString => ResourceStringLoader.GetString(401198774);
}
