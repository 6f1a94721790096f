/*
 * Hosts a chart whose view model and clipboard export share the single ChartData instance created
 * in the constructor; the copy handler exports that instance as text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

public sealed partial class CartesianChartView : UserControl {
    private readonly ChartData chartData;

    public CartesianChartView()
    {
        InitializeComponent();
        chartData = new ChartData();
        base.DataContext = new ChartViewModel(chartData);
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(ChartExport.ToText(chartData));
    }
}
