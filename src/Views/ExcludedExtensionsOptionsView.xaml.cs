/*
 * Code-behind for an options panel: one handler closes the RadDropDownButton that contains the
 * clicked element, and the other resets the bound kc's excluded-extensions text to the project
 * default.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class ExcludedExtensionsOptionsView : UserControl
{
	public ExcludedExtensionsOptionsView()
	{
		InitializeComponent();
	}

	private void CloseDropDownButton_Click(object sender, RoutedEventArgs e)
	{
		FrameworkElement element;
		if ((element = sender as FrameworkElement) != null)
		{
			RadDropDownButton dropDown;
			// Nothing happens when the sender has no RadDropDownButton ancestor.
			if ((dropDown = ParentOfTypeExtensions.ParentOfType<RadDropDownButton>(element)) != null)
			{
				dropDown.IsOpen = false;
			}
		}
	}

	private void DefaultExtensionsButton_Click(object sender, RoutedEventArgs e)
	{
		kc host;
		if ((host = base.DataContext as kc) != null)
		{
			host.FilePermissionsExcludedExtensionsText = global::PermissionsReporter.Model.Project.DefaultExcludedExts;
		}
	}
}
