/*
 * Builds a read-only property grid from a map of names to value lists, with one grid entry per
 * value. Each value is wrapped in a named item, each item gets its own bound definition, and the
 * list of items becomes the grid's source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using PermissionsReporter.Strings;

namespace Views;

public sealed partial class PropertyGridView
{
    public PropertyGridView(Dictionary<string, List<string>> values)
    {
        InitializeComponent();
        try
        {
            // Suspended so the clear and bulk add below are not announced one by one; the finally
            // block resumes them even if building fails.
            Grid.PropertyDefinitions.SuspendNotifications();
            List<PropertyItem> list = new();
            foreach (string text in values.Keys)
            {
                // A key with three values yields three items that share that key's name.
                list.AddRange(values[text].Select(e =>
                {
                    PropertyItem item = new();
                    item.SetName(text);
                    // Null or empty values show the shared "not set" text instead of a blank cell.
                    item.Value = string.IsNullOrEmpty(e) ? CommonStrings.NotSet : e;
                    return item;
                }));
            }
            // Cleared first so repeated construction never stacks definitions.
            Grid.PropertyDefinitions.Clear();
            // Name serves as both label and group, and each binding's source is its own item.
            Grid.PropertyDefinitions.AddRange(list.Select(item => new Telerik.Windows.Controls.Data.PropertyGrid.PropertyDefinition
            {
                DisplayName = item.GetName(),
                GroupName = item.GetName(),
                Binding = new Binding(StringLookup.Get(-225809656))
                {
                    Source = item
                },
                IsReadOnly = true
            }));
            Grid.Item = list;
        }
        finally
        {
            Grid.PropertyDefinitions.ResumeNotifications();
        }
    }
}
