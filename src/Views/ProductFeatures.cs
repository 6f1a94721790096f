namespace Views;

/// <summary>
/// Names of the licensed features that the project options gate with LicenseHelper.EnsureFeatureLicensed.
/// </summary>
public static class ProductFeatures
{
    public const string ActionGenerateReports = nameof(ActionGenerateReports);
    public const string AlertSendEmail = nameof(AlertSendEmail);
}
