/*
 * Holds one folder's snapshot for reporting: its folder node, permission items, depth, full path
 * and optional child access rule entries. The folder, items and path can be replaced through their
 * setters, while depth and children are fixed at construction or through init. ToString and
 * PrintMembers build a text form from resource strings, and Deconstruct returns the five values in
 * constructor order.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using PermissionsReporter.Model;

/// <summary>
/// Although declared as a record, the equality it generates compares the list fields by reference,
/// so two snapshots with equal contents but different list instances are not equal.
/// </summary>
public sealed record FolderSnapshot
{
    private Views.FolderNode m_folder;
    private List<PermissionsItem> m_permissionsItems;
    private readonly int m_depth;
    private string m_fullPath;
    private readonly List<AccessRuleEntry>? m_children;

    /// <summary>
    /// The lists are stored as passed, not copied, so later changes the caller makes to them show
    /// through this snapshot; children defaults to null.
    /// </summary>
    public FolderSnapshot(
        Views.FolderNode folder,
        List<PermissionsItem> permissionsItems,
        int depth,
        string fullPath,
        List<AccessRuleEntry>? children = null)
    {
        m_folder = folder;
        m_permissionsItems = permissionsItems;
        m_depth = depth;
        m_fullPath = fullPath;
        m_children = children;
    }

    public Views.FolderNode GetFolder()
    {
        return m_folder;
    }

    public void SetFolder(Views.FolderNode folder)
    {
        m_folder = folder;
    }

    /// <summary>
    /// Returns the stored list itself, so adding or removing items here changes the snapshot's
    /// contents.
    /// </summary>
    public List<PermissionsItem> GetItems()
    {
        return m_permissionsItems;
    }

    public void SetItems(List<PermissionsItem> permissionsItems)
    {
        m_permissionsItems = permissionsItems;
    }

    /// <summary>
    /// The init accessor lets a with expression give a copy a different depth while the original
    /// stays unchanged.
    /// </summary>
    public int Depth {
        get => m_depth;
        init => m_depth = value;
    }

    public string GetPath()
    {
        return m_fullPath;
    }

    public void SetPath(string fullPath)
    {
        m_fullPath = fullPath;
    }

    public List<AccessRuleEntry>? Children
    {
        get => m_children;
        init => m_children = value;
    }

    public override string ToString()
    {
        // The text comes from resource strings, so the field labels in the output depend on the
        // resource table.
        StringBuilder stringBuilder = new(ResourceStringLoader.GetString(401136246));
        stringBuilder.Append(ResourceStringLoader.GetString(401139673));
        // PrintMembers always returns true here, so a space is always written before the closing
        // brace.
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    bool PrintMembers(StringBuilder stringBuilder)
    {
        // This throws InsufficientExecutionStackException before the stack runs out when nested
        // members print themselves recursively.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        stringBuilder.Append(ResourceStringLoader.GetString(401136237));
        stringBuilder.Append(GetFolder());
        stringBuilder.Append(ResourceStringLoader.GetString(401136217));
        // Append(object) writes the list's ToString result, which is its type name rather than its
        // elements; a null Children appends nothing.
        stringBuilder.Append(GetItems());
        stringBuilder.Append(ResourceStringLoader.GetString(401136188));
        stringBuilder.Append(Depth.ToString());
        stringBuilder.Append(ResourceStringLoader.GetString(401136175));
        stringBuilder.Append(GetPath());
        stringBuilder.Append(ResourceStringLoader.GetString(401136132));
        stringBuilder.Append(Children);
        return true;
    }

    /// <summary>
    /// The out parameters follow the constructor's order, so positional deconstruction lines up
    /// with construction.
    /// </summary>
    public void Deconstruct(
        out Views.FolderNode folder,
        out List<PermissionsItem> permissionsItems,
        out int depth,
        out string fullPath,
        out List<AccessRuleEntry>? children)
    {
        folder = GetFolder();
        permissionsItems = GetItems();
        depth = Depth;
        fullPath = GetPath();
        children = Children;
    }
}
