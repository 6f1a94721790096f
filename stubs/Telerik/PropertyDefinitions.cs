// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Data.PropertyGrid.PropertyDefinition,
// PropertyDefinitionCollection): the rows of a RadPropertyGrid and their collection, whose change notifications
// can be held back while it is refilled.
using System.Collections.Generic;
using System.Windows.Data;

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    /// <summary>
    /// One row of a property grid: a name, an optional group and the binding that gives the value.
    /// </summary>
    public class PropertyDefinition
    {
        public string DisplayName { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// Binding of the value; a binding without Source reads from the grid's Item.
        /// </summary>
        public BindingBase Binding { get; set; }

        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// Property definitions. Between SuspendNotifications and ResumeNotifications no change is reported; resuming
    /// reports one reset if anything changed.
    /// </summary>
    public class PropertyDefinitionCollection : Telerik.Windows.Data.SuspendableDescriptorCollection<PropertyDefinition>
    {
        public void AddRange(IEnumerable<PropertyDefinition> definitions)
        {
            SuspendNotifications();
            try
            {
                foreach (PropertyDefinition definition in definitions)
                {
                    Add(definition);
                }
            }
            finally
            {
                ResumeNotifications();
            }
        }
    }
}
