/// <summary>
/// Holds an on/off state.
/// </summary>
public sealed class ToggleState
{
    private bool _isEnabled;

    public ToggleState(bool isEnabled)
    {
        // The constructor stores its value through SetEnabled, so both writes to the state take
        // the same path.
        SetEnabled(isEnabled);
    }

    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }
}
