using System.Runtime.Serialization;

namespace PermissionsReporter.Licensing;

/// <summary>
/// A licence as stored in the settings file: the key the user entered and when it was installed.
/// An empty key is the free edition.
/// </summary>
[DataContract(Name = "License", Namespace = "http://schemas.datacontract.org/2004/07/PermissionsReporter.Licensing")]
public class License
{
    /// <summary>
    /// The feature name the export gate passes to LicenseHelper.EnsureFeatureLicensed.
    /// </summary>
    public const string TRIAL_NAME = nameof(TRIAL_NAME);

    public License()
    {
        Defaults();
    }

    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        Defaults();
    }

    private void Defaults()
    {
        LicenseKey = string.Empty;
        InstallDate = DateTime.MinValue;
    }

    [DataMember]
    public string LicenseKey { get; set; }

    [DataMember]
    public DateTime InstallDate { get; set; }
}
