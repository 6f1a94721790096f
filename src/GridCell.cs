/// <summary>
/// Immutable grid cell made of a required label plus row, column and span, with a check for cells
/// that have no position yet.
/// </summary>
public sealed class GridCell {
    private readonly string label;
    private readonly int row;
    private readonly int column;
    private readonly int span;
    public GridCell(string label, int row, int column, int span) {
        // A null label throws at construction, so Label and ToString never return null.
        this.label = label ?? throw new ArgumentNullException(ResourceStringLoader.GetString(401125177));
        this.row = row;
        this.column = column;
        this.span = span;
    }
    public string Label {
        get {
            return label;
        }
    }
    public int GetRow() {
        return row;
    }
    public int GetColumn() {
        return column;
    }
    public int GetSpan() {
        return span;
    }
    public bool IsUnplaced() {
        // Both coordinates must be -1. A cell at row -1, column 3 does not count as unplaced.
        return GetRow() == -1 && GetColumn() == -1;
    }
    public override string ToString() {
        return Label;
    }
}
