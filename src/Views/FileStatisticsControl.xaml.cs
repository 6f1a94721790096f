/*
 * Shows a new FileStats through a FileStatsViewModel; the copy button puts a text report of that
 * same object on the clipboard.
 */
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class FileStatsPanel : System.Windows.Controls.UserControl
{
    readonly PermissionsReporter.Model.Stats.FileStats fileStats;

    public FileStatsPanel()
    {
        InitializeComponent();

        fileStats = new();

        base.DataContext = new FileStatsViewModel(fileStats);
    }

    private void CopyButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        System.Windows.Clipboard.SetText(ReportFormatter.FormatReport(fileStats));
    }
}
