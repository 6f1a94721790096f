/*
 * Builds a read-only Telerik property grid from a map of keys to value lists. Each value becomes
 * its own PropertyRow, and each row gets a property definition bound to that row's Value. Change
 * notifications on the definition collection are suspended while it is rebuilt, and resumed in a
 * finally block so that an exception cannot leave them suspended.
 */
using LinkDotNet.StringBuilder;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PermissionsReporter.CoreStd.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Telerik.Windows.Data;

namespace Views
{
    /// <summary>
    /// Interaction logic for AdvancedView.xaml
    /// </summary>
    public partial class AdvancedView : ViewBase
    {
        public AdvancedView(Dictionary<string, List<string>> properties)
        {
            InitializeComponent();
            try
            {
                this.propertyGrid.PropertyDefinitions.SuspendNotifications();

                var rows = new List<PropertyRow>();
                foreach (string key in properties.Keys)
                {
                    // A key with an empty list adds no rows, so it gets no entry in the grid.
                    rows.AddRange(properties[key].Select(value =>
                    {
                        var row = new PropertyRow();
                        row.wr(key);
                        // Null or empty values show GlobalStrings.NotSet instead of a blank cell.
                        row.Value = string.IsNullOrEmpty(value) ? GlobalStrings.NotSet : value;
                        return row;
                    }));
                }

                this.propertyGrid.PropertyDefinitions.Clear();
                // Each binding uses its own row as Source, so every definition shows that row's
                // value.
                this.propertyGrid.PropertyDefinitions.AddRange(rows.Select(row => new PropertyDefinition()
                {
                    DisplayName = row.wq(),
                    GroupName = row.wq(),
                    Binding = new System.Windows.Data.Binding(nameof(PropertyRow.Value))
                    {
                        Source = row
                    },
                    IsReadOnly = true
                }));

                this.propertyGrid.Item = rows;
            }
            finally
            {
                this.propertyGrid.PropertyDefinitions.ResumeNotifications();
            }
        }
    }
}
