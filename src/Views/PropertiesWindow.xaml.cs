/*
 * Fills a read-only property grid from a map of property names to value lists. Each value becomes
 * its own item labelled with its key, and null or empty values show CommonStrings.NotSet. Each
 * item gets a definition bound to its Value and grouped under its key. Notifications stay
 * suspended during the rebuild and are resumed in finally, even if construction throws.
 */
using Telerik.Windows.Controls.Data.PropertyGrid;
using PermissionsReporter.Strings;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Telerik.Windows.Data;

namespace Views;
public sealed partial class PropertiesWindow
{
    public PropertiesWindow(Dictionary<string, List<string>> properties)
    {
        InitializeComponent();
        try
        {
            PropertyGrid.PropertyDefinitions.SuspendNotifications();
            var items = new List<PropertyItem>();
            foreach (string key in properties.Keys)
            {
                // A key with three values yields three items, which appear as three rows in one
                // group named after that key.
                items.AddRange(properties[key].Select(value =>
                {
                    var item = new PropertyItem();
                    item.SetText(key);
                    item.Value = string.IsNullOrEmpty(value) ? CommonStrings.NotSet : value;
                    return item;
                }));
            }

            PropertyGrid.PropertyDefinitions.Clear();
            PropertyGrid.PropertyDefinitions.AddRange(items.Select(static item => new PropertyDefinition
            {
                DisplayName = item.GetText(),
                GroupName = item.GetText(),
                Binding = new Binding("Value")
                {
                    Source = item
                },
                IsReadOnly = true
            }));

            PropertyGrid.Item = items;
        }
        finally
        {
            PropertyGrid.PropertyDefinitions.ResumeNotifications();
        }
    }
}
