/*
 * Mutable holder for the attributes of one resolved principal, with kind flags set independently
 * and two derived properties computed on each read.
 */
using System.Security.Principal;

namespace PermissionsReporter.Core.ActiveDirectory;

public class PrincipalData
{
    public SecurityIdentifier? Sid { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public string? Title { get; set; }
    public string? Department { get; set; }
    public string? Manager { get; set; }
    public DateTime? Created { get; set; }

    /// <summary>
    /// These flags are plain setters, and no precedence between them is enforced here, unlike
    /// ObjectClassClassifier.Classify.
    /// </summary>
    public bool IsGroup { get; set; }
    public bool IsUser { get; set; }
    public bool IsComputer { get; set; }
    public bool IsManagedServiceAccount { get; set; }
    public bool IsGroupManagedServiceAccount { get; set; }

    public bool IsDisabled { get; set; }
    public bool IsDomain { get; set; }
    public bool IsMachine { get; set; }

    public string? DomainName { get; set; }
    public string? ComputerName { get; set; }
    public string? DistinguishedName { get; set; }
    public string? HistoricalSid { get; set; }

    /// <summary>
    /// An empty string counts the same as null, so only a non-empty HistoricalSid marks the
    /// principal as found through an older SID.
    /// </summary>
    public bool WasResolvedFromHistoricalSid => !string.IsNullOrEmpty(HistoricalSid);
    public bool IsServiceAccount => IsManagedServiceAccount || IsGroupManagedServiceAccount;
}
