namespace PermissionsReporter.Streams.Email;

/// <summary>
/// Identifiers of the parts an e-mailed report is grouped by; a report section names its part
/// through <see cref="ReportSection.SectionId"/>.
/// </summary>
public static class EmailMessageContext
{
    public static readonly string FileStatsPartId = ResourceStringLoader.GetString(401137263);
}
