/*
 * Code-behind for the settings import/export panel; it only loads XAML.
 */
using System.Windows.Controls;

namespace Views
{
	public sealed partial class SettingsImportExportPanel : global::System.Windows.Controls.UserControl
	{
		public SettingsImportExportPanel()
		{
			this.InitializeComponent();
		}
	}
}
