/*
 * Shows a FolderStats created at construction through an au view model, and the copy button puts
 * l.uu's text for that same instance on the clipboard.
 */
using PermissionsReporter.Model.Stats;
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed partial class FolderStatsView : UserControl
{
    private readonly FolderStats _stats;

    public FolderStatsView()
	{
		InitializeComponent();
        _stats = new FolderStats();
        base.DataContext = new au(_stats);
	}

    private void CopyButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(l.uu(_stats));
    }
}
