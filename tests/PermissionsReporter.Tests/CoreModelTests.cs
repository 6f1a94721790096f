/*
 * Each case builds a principal through one helper and reads one derived member, either directly or
 * through a PermissionsItem wrapper. Because nothing but the type differs between principals,
 * every assertion isolates the effect of a single PrincipalType value.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Strings;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// The rules that SecurityPrincipalDetails derives from its type: which accounts have an enabled
/// state (the reports' Enabled column), which count as service accounts and groups, and the type's
/// display text. Principals carry no SID.
/// </summary>
public class CoreModelTests
{
    /// <summary>
    /// The account name is a fixed placeholder and no other field is set, so the type is the only
    /// input the derived members can react to.
    /// </summary>
    private static SecurityPrincipalDetails Principal(SecurityPrincipalDetails.PrincipalType type) =>
        new() { AccountName = "x", Type = type };

    [Fact]
    public void EnabledText_IsEmptyForGroupsAndUnknown_AndYesOrNoForAccounts()
    {
        // Enabled text is read from a PermissionsItem built over the principal, not from the
        // principal itself, so this local function wraps each type before reading it.
        string Text(SecurityPrincipalDetails.PrincipalType type) => new PermissionsItem(Principal(type)).GetEnabledText();

        // An empty string, not "No", means the principal has no enabled state at all; groups and
        // Unknown land here.
        Assert.Equal(string.Empty, Text(SecurityPrincipalDetails.PrincipalType.Group));
        Assert.Equal(string.Empty, Text(SecurityPrincipalDetails.PrincipalType.WellKnownGroup));
        Assert.Equal(string.Empty, Text(SecurityPrincipalDetails.PrincipalType.Unknown));
        Assert.Equal(CommonStrings.Yes, Text(SecurityPrincipalDetails.PrincipalType.User));
        Assert.Equal(CommonStrings.No, Text(SecurityPrincipalDetails.PrincipalType.UserDisabled));
        // The disabled variant of a group managed service account still yields No, so the disabled
        // state decides the text whatever kind of account it is.
        Assert.Equal(CommonStrings.No, Text(SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccountDisabled));
    }

    [Fact]
    public void ServiceAccounts_AreFlaggedEnabledOrNot_AndAreNoGroups()
    {
        Assert.True(Principal(SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountDisabled).IsServiceAccount);
        Assert.True(Principal(SecurityPrincipalDetails.PrincipalType.UserManagedServiceAccount).IsServiceAccount);
        Assert.False(Principal(SecurityPrincipalDetails.PrincipalType.User).IsServiceAccount);

        // Despite its name, a group managed service account is not counted as a group, while local
        // and domain groups are.
        Assert.False(Principal(SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccount).IsGroup);
        Assert.True(Principal(SecurityPrincipalDetails.PrincipalType.LocalGroup).IsGroup);
        Assert.True(Principal(SecurityPrincipalDetails.PrincipalType.Group).IsGroup);
    }

    [Fact]
    public void TypeString_UsesThePrincipalStrings_ElseTheTypeName()
    {
        Assert.Equal(CorePrincipalStrings.PrincipalTypeUserDisabled, Principal(SecurityPrincipalDetails.PrincipalType.UserDisabled).TypeString);
        // The expected value is the bare enum member name, the fallback shown when no principal
        // string is used for the type.
        Assert.Equal("DomainController", Principal(SecurityPrincipalDetails.PrincipalType.DomainController).TypeString);
    }
}
