using System.Collections.Generic;

/// <summary>
/// A named group of report fields
/// </summary>
public sealed class PermissionGroup
{
    private string name = string.Empty;
    /// <summary>
    /// The list starts empty, so GetItems never returns null unless SetItems is given null.
    /// </summary>
    private List<ReportField> items = new List<ReportField>();

    /// <summary>
    /// Gets the group name
    /// </summary>
    public string GetName()
    {
        return name;
    }

    /// <summary>
    /// Sets the group name
    /// </summary>
    /// <param name="value"></param>
    public void SetName(string value)
    {
        name = value;
    }

    /// <summary>
    /// Gets the fields of the group
    /// </summary>
    public List<ReportField> GetItems()
    {
        // Hands out the stored list itself, so callers that change it change the group.
        return items;
    }

    /// <summary>
    /// Sets the fields of the group
    /// </summary>
    /// <param name="value"></param>
    public void SetItems(List<ReportField> value)
    {
        // The list is kept as passed, not copied, and null is accepted.
        items = value;
    }
}
