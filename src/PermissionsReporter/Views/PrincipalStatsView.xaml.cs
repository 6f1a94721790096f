/*
 * Shows principal statistics by binding one PrincipalStats instance through a view model, while
 * the copy button writes that same instance's formatted text to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model.Stats;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace PermissionsReporter.Views {
    /// <summary>
    /// Interaction logic for PrincipalStatsView.xaml
    /// </summary>
    public sealed partial class PrincipalStatsView : UserControl {
        private readonly PrincipalStats stats;
        public PrincipalStatsView() {
            this.InitializeComponent();
            this.stats = new PrincipalStats();
            this.DataContext = new PrincipalStatsViewModel(this.stats);
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e) {
            // Formats the instance handed to the view model, not a new one.
            Clipboard.SetText(StatsClipboardFormatter.Format(this.stats));
        }
    }
}
