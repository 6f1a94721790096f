namespace Views;

/// <summary>
/// One row of <see cref="PropertiesWindow"/>: the name of a directory property and one of its
/// values. The grid binds to <see cref="Value"/>; the name becomes the row's caption and group.
/// </summary>
public sealed class PropertyItem
{
    private string _text = string.Empty;

    public string Value { get; set; } = string.Empty;

    public string GetText()
    {
        return _text;
    }

    public void SetText(string text)
    {
        _text = text;
    }
}
