/*
 * A permission node for a member of a security principal that passes all its constructor arguments
 * unchanged to its base.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;

namespace Views
{
    public sealed class SecurityPrincipalMemberNode : PermissionNodeBase
    {
        public SecurityPrincipalMemberNode(FolderNode parentNode, SecurityPrincipalDetails securityPrincipalDetailsMember, PermissionsItem principalItem)
            : base(parentNode, securityPrincipalDetailsMember, principalItem)
        {
        }

        /// <summary>
        /// Reads IsNestedMember from the details returned by GetPrincipalDetails. HasGroupMembers
        /// is always false, and reading GroupMemberNodes throws InvalidOperationException.
        /// </summary>
        public bool IsNestedMember => GetPrincipalDetails().IsNestedMember;

        public override bool HasGroupMembers => false;

        public System.Collections.Generic.IEnumerable<SecurityPrincipalMemberNode> GroupMemberNodes => throw new System.InvalidOperationException();
    }
}
