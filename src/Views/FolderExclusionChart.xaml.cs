/*
 * Creates one FolderStats and hands it to both the view model and the copy handler. The copied
 * report is therefore built from the state of that same object at the moment of the click.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model.Stats;

namespace Views;

public sealed partial class FolderStatsView : UserControl
{
    private readonly FolderStats stats;

    public FolderStatsView()
    {
        InitializeComponent();
        stats = new FolderStats();
        DataContext = new FolderStatsViewModel(stats);
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(ReportFormatter.FormatReport(stats));
    }
}
