/*
 * Plain settable holder for a grid column's unique name and its sort direction, with a
 * parameterless constructor.
 */
using System.Collections.Frozen;
using System.ComponentModel;
using Telerik.Windows.Data;

namespace PermissionsReporter.Utility;

public class SortDescriptorProxy
{
    public SortDescriptorProxy()
    {
    }

    public string ColumnUniqueName { get; set; }
    public ListSortDirection SortDirection { get; set; }
}
