/*
 * Code-behind that only loads the item list's XAML layout.
 */
using System.Windows.Controls;

namespace Views
{
	public sealed partial class ItemListView : global::System.Windows.Controls.UserControl
	{
		public ItemListView()
		{
			this.InitializeComponent();
		}
	}
}
