/*
 * An access entry for a group member that reads IsNestedMember from its principal and lists no
 * members of its own: HasGroupMembers is false and reading GroupMemberNodes throws.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;

namespace Views;

public sealed class GroupNode : AccessEntry
{
    public GroupNode(FolderNode parent, SecurityPrincipalDetails principal, PermissionsItem item)
        : base(parent, principal, item)
    {
    }

    public bool IsNestedMember => GetPrincipal().IsNestedMember;

    public override bool HasGroupMembers => false;

    public IEnumerable<GroupNode> GroupMemberNodes => throw new InvalidOperationException();
}
