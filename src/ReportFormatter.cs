/*
 * Renders a report section as plain text: an upper-case title framed by divider lines, then each
 * metric's name followed by its rows. Key-value rows print on one line, and table or chart rows
 * print their details as column-aligned text; rows of other kinds print nothing. FormatReport
 * drives the output and calls FormatTextTable for each row that has details, and both append in
 * order to one shared StringBuilder.
 */
using PermissionsReporter.CoreStd.Utility;
using System.Text;
using Views;

public static class ReportFormatter
{
    public static string FormatReport(ReportSection reportSection)
    {
        var sb = new StringBuilder(GlobalStrings.ReportDivider + "\r\n");
        sb.AppendLine(reportSection.SectionName.ToUpperInvariant());
        sb.AppendLine(GlobalStrings.ReportDivider);

        foreach (var stat in reportSection.GetDetailedMetrics())
        {
            sb.AppendLine();
            sb.AppendLine($"{stat.GetName()}:");

            foreach (var row in stat.GetItems())
            {
                switch (row.Type)
                {
                    case VisualizationKind.KeyValue:
                        sb.AppendLine($"  {row.Label} {row.Value}");
                        break;

                    case VisualizationKind.Table:
                    case VisualizationKind.Chart:
                        // Table and chart rows without details are skipped, so a metric can show
                        // only its name line.
                        if (row.Details is not null)
                        {
                            FormatTextTable(sb, row.Details);
                        }
                        break;
                }
            }
        }

        sb.AppendLine();

        sb.AppendLine(GlobalStrings.ReportDivider);

        return sb.ToString();
    }

    private static void FormatTextTable(StringBuilder sb, ReportTable table)
    {
        // CALCULATE COLUMN WIDTHS
        // ============================================
        int[] colWidths = new int[table.GetValues().Count];

        // Check Headers
        for (int i = 0; i < table.GetValues().Count; i++)
        {
            colWidths[i] = table.GetValues()[i].Length;
        }

        // Check Rows
        foreach (var row in table.GetGroups())
        {
            // Each width starts at its header's length and grows to the longest cell in that
            // column. Cells past the header count are ignored, so a row longer than the headers is
            // cut off. Example: header "Name" (4) with cells "a" and "Reports" gives a width of 7.
            for (int i = 0; i < row.Count && i < colWidths.Length; i++)
            {
                colWidths[i] = Math.Max(colWidths[i], row[i].Length);
            }
        }

        // PADDING
        // ============================================
        // Headers Padding
        List<string> paddedHeaders = [];
        for (int i = 0; i < table.GetValues().Count; i++)
        {
            paddedHeaders.Add(table.GetValues()[i].PadRight(colWidths[i]));
        }

        sb.AppendLine($"  {string.Join(GlobalStrings.ColumnDivider, paddedHeaders)}");
        // The underline has one run of dashes per column, each as wide as its column.
        sb.AppendLine($"  {string.Join(GlobalStrings.ColumnDividerAlt, colWidths.Select((width) => new string('-', width)))}");

        // Rows Padding
        foreach (var row in table.GetGroups())
        {
            List<string> paddedRow = [];
            // A row shorter than the header list yields fewer cells, and its missing columns get
            // no padding.
            for (int i = 0; i < row.Count && i < colWidths.Length; i++)
            {
                paddedRow.Add(row[i].PadRight(colWidths[i]));
            }
            sb.AppendLine($"  {string.Join(GlobalStrings.ColumnDivider, paddedRow)}");
        }
    }
}
