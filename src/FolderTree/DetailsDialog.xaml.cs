using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace FolderTree
{
	/// <summary>
	/// Interaction logic for DetailsDialog.xaml
	/// </summary>
	[Guid("5232B88E-7975-4497-B18C-361BA7E6FC5B")]
	public sealed partial class DetailsDialog : Window
	{
		/// <summary>
		/// Initializes a new instance of the DetailsDialog class
		/// </summary>
		public DetailsDialog()
		{
			InitializeComponent();
			// PreviewKeyDown tunnels, so Escape closes the window before a focused child control
			// can handle the key.
			PreviewKeyDown += OnPreviewKeyDown;
		}

		/// <summary>
		/// Key listener for this form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}
	}
}
