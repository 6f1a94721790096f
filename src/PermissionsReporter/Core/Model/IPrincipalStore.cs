using System.Security.Principal;

namespace PermissionsReporter.Core.Model;

/// <summary>
/// Store of resolved principals, keyed by SID and computer, shared by the threads of one scan.
/// </summary>
public interface IPrincipalStore
{
    bool TryGetPrincipal(SecurityIdentifier securityIdentifier, string? domainName, out SecurityPrincipalDetails principal);

    void AddPrincipal(SecurityIdentifier securityIdentifier, string? domainName, SecurityPrincipalDetails principal);

    void AddHistoricalSidRedirect(SecurityIdentifier historicalSecurityIdentifier, SecurityIdentifier liveSecurityIdentifier);

    SecurityPrincipalDetails GetOrResolve(SecurityIdentifier securityIdentifier, string? domainName, Func<SecurityPrincipalDetails> principalLookup);
}
