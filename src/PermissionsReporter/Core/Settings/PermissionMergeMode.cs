namespace PermissionsReporter.Core.Settings;

/// <summary>
/// How entries for the same trustee on one object are merged in the results tree.
/// </summary>
public enum PermissionMergeMode
{
    None,
    Shared,
    MergeScopesAndRights
}
