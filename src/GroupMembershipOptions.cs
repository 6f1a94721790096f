/// <summary>
/// Holds one optional flag, taken from the constructor, for including group members.
/// </summary>
public sealed class GroupMembershipOptions(bool? e = null)
{
    public bool? IncludeGroupMembers { get; set; } = e;
}
