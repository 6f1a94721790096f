using System.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for EmptyPanel.xaml
	/// </summary>
	public sealed partial class EmptyPanel : UserControl
	{
		/// <summary>
		/// Only loads the empty grid from XAML; it holds no state.
		/// </summary>
		public EmptyPanel()
		{
			InitializeComponent();
		}
	}
}
