using Views;

/// <summary>
/// Represents a labelled value shown in a report.
/// </summary>
public sealed class ReportField
{
    /// <summary>
    /// Gets or sets the label text.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the value text.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets how the field is visualized.
    /// </summary>
    public VisualizationKind Type { get; set; }

    /// <summary>
    /// Gets or sets the table holding the field's details.
    /// </summary>
    public ReportTable? Details { get; set; }
}
