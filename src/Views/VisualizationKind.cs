/*
 * Selects how data is shown: as key/value pairs, a table or a chart.
 */
namespace Views;

public enum VisualizationKind : int
{
    KeyValue = 0,
    Table = 1,
    Chart = 2
}
