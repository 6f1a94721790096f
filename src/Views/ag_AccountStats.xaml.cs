/*
 * PrincipalStatsView owns one PrincipalStats instance and wraps it in a PrincipalStatsViewModel as
 * its DataContext. The copy button puts the string l.uu returns for that same instance on the
 * clipboard.
 */
using System.Windows;
using System.Windows.Controls;

using PermissionsReporter.Model.Stats;

namespace Views;

public sealed partial class PrincipalStatsView : UserControl
{
    readonly PrincipalStats stats;

    public PrincipalStatsView()
    {
        InitializeComponent();
        this.stats = new();
        DataContext = new PrincipalStatsViewModel(stats);
    }

    void CopyButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(l.uu(stats));
    }
}

#pragma warning restore CA1515
