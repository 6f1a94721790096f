/*
 * Shows a dictionary of string lists as read-only grid rows, one row per value, labelled with its
 * key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PermissionsReporter.Core.Model;
using Telerik.Windows.Data;

namespace FolderTree
{
	/// <summary>
	/// Interaction logic for DataPopUp.xaml
	/// </summary>
	public sealed partial class DataPopUp : Window
	{
		/// <summary>
		/// Initializes a new instance of the DataPopUp class
		/// </summary>
		/// <param name="values"></param>
		public DataPopUp(Dictionary<string, List<string>> values)
		{
			InitializeComponent();
			try
			{
				// Suspending notifications while the definitions are rebuilt groups the updates;
				// the finally block resumes them even if building throws.
				PropertyGrid.PropertyDefinitions.SuspendNotifications();
				List<KeyValueItem> listitems = [];
				foreach (string current in values.Keys)
				{
					// A key with three values gives three rows; null or empty values show the
					// not-set text.
					listitems.AddRange(values[current].Select(x => new KeyValueItem() { Key = current, Value = string.IsNullOrEmpty(x) ? PermissionsReporter.CoreStd.Utility.GlobalStrings.NotSet : x }));
				}
				PropertyGrid.PropertyDefinitions.Clear();
				// Each definition binds to its own item, so rows sharing a key keep distinct
				// values.
				PropertyGrid.PropertyDefinitions.AddRange(listitems.Select(x => new Telerik.Windows.Controls.Data.PropertyGrid.PropertyDefinition() { DisplayName = x.Key, Binding = new System.Windows.Data.Binding("Value") { Source = x }, IsReadOnly = true }));
				PropertyGrid.Item = listitems;
			}
			finally
			{
				PropertyGrid.PropertyDefinitions.ResumeNotifications();
			}
		}
	}
}
