/*
 * Holds one ShareStats instance shared by two paths: it is wrapped in the global-namespace
 * ShareStatsView type as the data context, and the copy button formats that same instance into a
 * report on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model.Stats;

namespace Views;

public sealed partial class ShareStatsView : UserControl
{
    private readonly ShareStats shareStats;

    public ShareStatsView()
    {
        InitializeComponent();
        this.shareStats = new ShareStats();
        this.DataContext = new global::ShareStatsView(shareStats);
    }

    private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(ReportFormatter.FormatReport(shareStats));
    }
}
