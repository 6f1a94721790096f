/// <summary>
/// Holds one object given at construction and returns that same reference from GetValue.
/// </summary>
internal sealed class ValueHolder
{
    private readonly object _value;

    public ValueHolder(object value)
    {
        _value = value;
    }

    public object GetValue()
    {
        return _value;
    }
}
