/*
 * Shows a read-only property grid built from a dictionary that maps each name to a list of values.
 * Each value becomes its own PropertyItem with a matching PropertyDefinition bound to that item's
 * Value. A key with several values therefore appears several times, grouped under the key name.
 * Notifications on the definitions collection are suspended while it is rebuilt and resumed in
 * finally, even if building throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using PermissionsReporter.CoreStd.Utility;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Reporting;

/// <summary>
/// Interaction logic for DataExportContextDialog.xaml
/// </summary>
public sealed partial class DataExportContextDialog
{
	public DataExportContextDialog( Dictionary<string, List<string>> properties )
	{
		InitializeComponent();

		try
		{
			propertyGrid.PropertyDefinitions.SuspendNotifications();

			var propertyList = new List<PropertyItem>();

			foreach ( string propName in properties.Keys )
			{
				// Null or empty values display as GlobalStrings.NotSet; for example a key with
				// values "" and "x" yields two items showing NotSet and x.
				propertyList.AddRange( properties[ propName ].Select( propValue => new PropertyItem
				                                                                    {
					                                                                    Key = propName,
					                                                                    Value =
						                                                                    String.IsNullOrEmpty( propValue )
							                                                                    ? GlobalStrings
							                                                                      .NotSet
							                                                                    : propValue
				                                                                    } ) );
			}


			// Existing definitions are removed so that only the ones built below appear in the
			// grid.
			propertyGrid.PropertyDefinitions.Clear();

			// The binding's Source is the item itself, so each row reads its own Value rather than
			// a property of the grid's Item; IsReadOnly keeps the values from being edited.
			propertyGrid.PropertyDefinitions.AddRange( propertyList.Select( p => new PropertyDefinition
			                                                                     {
				                                                                     DisplayName = p.Key,
				                                                                     GroupName = p.Key,
				                                                                     Binding = new Binding( "Value" )
					                                                                       {
						                                                                       Source = p
					                                                                       },
				                                                                     IsReadOnly = true
			                                                                     } ) );

			// Assigned after the definitions exist, while notifications are still suspended.
			propertyGrid.Item = propertyList;
		}
		finally
		{
			propertyGrid.PropertyDefinitions.ResumeNotifications();
		}
	}
}
