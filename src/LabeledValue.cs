/// <summary>
/// Mutable pair of a text label and a long value. Label starts as an empty string rather than null,
/// and Value starts at zero.
/// </summary>
public sealed class LabeledValue
{
    private long _value;
    private string _label = string.Empty;

    public LabeledValue()
    {
    }

    public string Label
    {
        get { return _label; }
        set { _label = value; }
    }

    public long Value
    {
        get { return _value; }
        set { _value = value; }
    }
}
