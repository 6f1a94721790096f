using System.Security.Principal;

namespace PermissionsReporter.Core.Model;

/// <summary>
/// Basic identity of a trustee as read from a SID lookup: account name, domain, computer and the
/// kind of account.
/// </summary>
public class SecurityPrincipalInfo
{
    /// <summary>
    /// Values match the Windows SID_NAME_USE enumeration that LookupAccountSid returns.
    /// </summary>
    public enum SidType
    {
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer,
        Label,
        LogonSession
    }

    public SecurityPrincipalInfo()
    {
    }

    public SecurityPrincipalInfo(SecurityIdentifier sid, string accountName, string domain, string computer, SidType type)
    {
        Sid = sid;
        AccountName = accountName;
        Domain = domain;
        Computer = computer;
        Type = type;
    }

    public SecurityIdentifier Sid { get; set; }
    public string SidString => Sid?.Value;
    public string AccountName { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public string Computer { get; set; } = string.Empty;
    public SidType Type { get; set; } = SidType.Unknown;
}
