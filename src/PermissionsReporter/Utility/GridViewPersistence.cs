/*
 * Saves and restores the layout of GridViewEx grids as one XML file per grid name in the
 * application's control-state folder. Telerik's persistence framework does the serializing: the
 * helper's constructor registers GridViewCustomPropertyProvider for GridViewEx. From then on the
 * grid's columns, sorting and grouping are written and read as three proxy lists rather than as
 * live grid objects. On load, InitializeObject first clears the grid's sorting, grouping and
 * active filters. RestoreValue then rebuilds each part from its saved list.
 */
using PermissionsReporter.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Persistence;
using Telerik.Windows.Persistence.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PermissionsReporter.Core.FileSystem;

namespace PermissionsReporter.Utility
{
    /// <summary>
    /// Creating an instance is what registers the custom provider, so one must exist before any
    /// grid state is saved or loaded.
    /// </summary>
    public class GridViewPersistenceHelper
    {
        public GridViewPersistenceHelper()
        {
            ServiceProvider.RegisterPersistenceProvider<ICustomPropertyProvider>(typeof(GridViewEx), new GridViewCustomPropertyProvider());     
        }
        
        // Build a PersistenceManager that allows the grid controls and the proxy types
        static PersistenceManager BuildPersistenceManager()
        {
            var pm = new PersistenceManager();
            pm.AllowGridViewControls();
            // The proxy classes and their lists are added to AllowedTypes next to the grid-control
            // types so the manager accepts them when saving and loading the custom properties.
            pm.AllowedTypes.Add(typeof(List<ColumnProxy>));
            pm.AllowedTypes.Add(typeof(List<SortDescriptorProxy>));
            pm.AllowedTypes.Add(typeof(List<GroupDescriptorProxy>));
            pm.AllowedTypes.Add(typeof(ColumnProxy));
            pm.AllowedTypes.Add(typeof(SortDescriptorProxy));
            pm.AllowedTypes.Add(typeof(GroupDescriptorProxy));
            return pm;
        }


        /// <summary>
        /// Writes to "&lt;folder&gt;/&lt;name&gt;.xml", for example "MainGrid" gives MainGrid.xml,
        /// and File.Create overwrites an earlier save under the same name.
        /// </summary>
        public void PersistObjectState(object obj, string name)
        {
            
            using (Stream data = BuildPersistenceManager().Save(obj))
            using (var fileStream = File.Create(Path.Combine(PathHelper.GetAppControlStatePath(), name + ".xml"), (int)data.Length))
            {
                // Rewinds so the copy starts at the first byte, whatever position Save left the
                // stream at.
                data.Seek(0, SeekOrigin.Begin);
                data.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// If no file exists for the name, the object keeps its current state and nothing is
        /// thrown.
        /// </summary>
        public void RestoreObjectState(object obj, string name)
        {
            string filePath = Path.Combine(PathHelper.GetAppControlStatePath(), name + ".xml");
            if (PathCommon.GetFileExistsLong(filePath))
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open))
                {
                    fileStream.Position = 0;
                    BuildPersistenceManager().Load(obj, fileStream);
                }
            }
        }
        
    }
    
    public class GridViewCustomPropertyProvider : ICustomPropertyProvider
    {
        public CustomPropertyInfo[] GetCustomProperties()
        {
            return new CustomPropertyInfo[]
            {
                new CustomPropertyInfo("Columns", typeof (List<ColumnProxy>)),
                new CustomPropertyInfo("SortDescriptor", typeof (List<SortDescriptorProxy>)),
                new CustomPropertyInfo("GroupDescriptor", typeof (List<GroupDescriptorProxy>))
            };
        }
        
        /// <summary>
        /// Resets the grid before saved values are applied, so restored sorting and grouping
        /// replace the current ones rather than adding to them.
        /// </summary>
        public void InitializeObject(object context)
        {
            if (context is GridViewEx dataGrid)
            {
                dataGrid.SortDescriptors.Clear();
                dataGrid.GroupDescriptors.Clear();

                // Reset column filters: clear filter descriptors for any column that has an active filter.
                dataGrid.Columns.OfType<GridViewColumn>().Where(e => e.ColumnFilterDescriptor.IsActive).ToList().ForEach(e => e.ClearFilters());
  
            }
        }

        public object InitializeValue(CustomPropertyInfo customPropertyInfo, object context)
        {
            return null;
        }
        public object ProvideValue(CustomPropertyInfo customPropertyInfo, object context)
        {
            // Contexts that are not GridViewEx, and property names not matched below, yield null,
            // so nothing is stored for them.
            if (!(context is GridViewEx dataGrid)) { return null; }

            switch (customPropertyInfo.Name)
            {
                case "Columns":
                {
                    var proxies = new List<ColumnProxy>();
                    // Columns with a DisplayIndex of -1 are skipped, as are the row-details toggle
                    // column and columns without a UniqueName, since restore finds columns by that
                    // name.
                    foreach (var column in dataGrid.Columns.OfType<GridViewColumn>().Where(e => e.DisplayIndex > -1))
                    {
                        if (!(column is GridViewToggleRowDetailsColumn) && column.UniqueName != null)
                        {
                            proxies.Add(new ColumnProxy() { UniqueName = column.UniqueName, DisplayOrder = column.DisplayIndex, Width = column.Width, IsVisible = column.IsVisible });
                        }
                    }
                    return proxies;
                }
                case "SortDescriptor":
                {
                    var proxies = new List<SortDescriptorProxy>();

                    // Only column-bound sort descriptors are kept, stored by column name and
                    // direction. Any other descriptor kind is dropped from the saved state.
                    foreach (var sortDescriptor in dataGrid.SortDescriptors)
                    {
                        if (sortDescriptor is ColumnSortDescriptor descriptor && descriptor.Column != null)
                        {
                            proxies.Add(new SortDescriptorProxy() { ColumnUniqueName = descriptor.Column.UniqueName, SortDirection = descriptor.SortDirection });
                        }
                    }

                    return proxies;
                }
                case "GroupDescriptor":
                {
                    var proxies = new List<GroupDescriptorProxy>();

                    // Grouping is captured the same way: only ColumnGroupDescriptor entries with a
                    // column are saved.
                    foreach (var groupDescriptor in dataGrid.GroupDescriptors)
                    {
                        var descriptor = groupDescriptor as ColumnGroupDescriptor;
                        if (descriptor != null && descriptor.Column != null)
                        {
                            proxies.Add(new GroupDescriptorProxy() { ColumnUniqueName = descriptor.Column.UniqueName, SortDirection = descriptor.SortDirection });
                        }
                    }

                    return proxies;
                }
            }
            return null;
        }
        public void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value)
        {
            if (!(context is GridViewEx dataGrid)) { return; }

            switch (customPropertyInfo.Name)
            {
                case "Columns":
                    if (value is List<ColumnProxy> columnProxies)
                    {
                        // Proxies are applied in saved order. A name that no longer matches a
                        // column is skipped, so renamed or removed columns leave the rest
                        // unaffected.
                        foreach (ColumnProxy proxy in columnProxies)
                        {
                            GridViewColumn column = dataGrid.Columns[proxy.UniqueName];
                            if (column == null) { continue; }
                            column.DisplayIndex = proxy.DisplayOrder;
                            column.Width = proxy.Width;
                            column.IsVisible = proxy.IsVisible;
                        }
                    }
                    break;
                case "SortDescriptor":
                    // Notifications are suspended so the grid handles the clear and all additions
                    // as one change when they resume. Clearing happens even if value is not a
                    // proxy list, which leaves the grid unsorted.
                    dataGrid.SortDescriptors.SuspendNotifications();
                    dataGrid.SortDescriptors.Clear();

                    if (value is List<SortDescriptorProxy> sortDescriptorProxies)
                    {
                        // List order becomes sort priority: for [Name ascending, Size descending],
                        // Name is the primary sort and Size breaks ties.
                        foreach (SortDescriptorProxy proxy in sortDescriptorProxies)
                        {
                            GridViewColumn column = dataGrid.Columns[proxy.ColumnUniqueName];

                            SortDescriptorCollection sortDescriptors = dataGrid.SortDescriptors;
                            ColumnSortDescriptor sortDesc = new ColumnSortDescriptor { Column = column };
                            sortDesc.SortDirection = proxy.SortDirection;
                            sortDescriptors.Add(sortDesc);
                        }
                    }
                    dataGrid.SortDescriptors.ResumeNotifications();
                    break;
                case "GroupDescriptor":
                    // Grouping follows the sort pattern: suspend, clear, rebuild in saved order,
                    // then resume. The first proxy becomes the outermost group.
                    dataGrid.GroupDescriptors.SuspendNotifications();
                    dataGrid.GroupDescriptors.Clear();

                    if (value is List<GroupDescriptorProxy> groupDescriptorProxies)
                    {
                        foreach (GroupDescriptorProxy proxy in groupDescriptorProxies)
                        {
                            GridViewColumn column = dataGrid.Columns[proxy.ColumnUniqueName];

                            GroupDescriptorCollection groupDescriptors = dataGrid.GroupDescriptors;
                            ColumnGroupDescriptor groupDesc = new ColumnGroupDescriptor { Column = column };
                            groupDesc.SortDirection = proxy.SortDirection;
                            groupDescriptors.Add(groupDesc);
                        }
                    }
                    dataGrid.GroupDescriptors.ResumeNotifications();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialized form of one column's layout. DisplayOrder holds the column's DisplayIndex, and
    /// Width keeps the GridViewLength so star, auto and pixel widths round-trip.
    /// </summary>
    public class ColumnProxy
    {
        public string UniqueName { get; set; }
        public int DisplayOrder { get; set; }
        public string Header { get; set; }
        public GridViewLength Width { get; set; }
        public bool IsVisible { get; set; }
    }
    
    /// <summary>
    /// One saved grouping level, keyed by column unique name. The direction is nullable because it
    /// is copied directly from ColumnGroupDescriptor.SortDirection.
    /// </summary>
    public class GroupDescriptorProxy
    {
        public string ColumnUniqueName { get; set; }
        public ListSortDirection? SortDirection { get; set; }    
    }
}
