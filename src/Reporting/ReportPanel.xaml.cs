/*
 * Code-behind for a user control whose only logic loads its XAML layout.
 */
using System.Windows.Controls;

namespace Reporting;

public sealed partial class ReportPanel : UserControl
{
	public ReportPanel() => InitializeComponent();
}
