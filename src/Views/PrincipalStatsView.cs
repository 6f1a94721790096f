/*
 * Creates a statistics object, gives it to a report view model used as DataContext, and the copy
 * button formats that same created object and puts the text on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views
{
    public sealed partial class PrincipalStatsView : UserControl
    {
        private readonly PermissionsReporter.Model.Stats.PrincipalStats _statsData;

        public PrincipalStatsView()
        {
            InitializeComponent();
            _statsData = new PermissionsReporter.Model.Stats.PrincipalStats();
            DataContext = new PrincipalStatsReport(_statsData);
        }

        private void RadCopyButton_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ReportFormatter.FormatReport(_statsData));
        }
    }
}
