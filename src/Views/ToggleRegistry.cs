/*
 * Keeps on/off flags keyed by property path behind a lazily created shared instance; a path that
 * was never set reads as on.
 */
using PermissionsReporter.Model;

namespace Views;

public sealed class ToggleRegistry
{
    static ToggleRegistry instance;

	readonly System.Collections.Generic.Dictionary<string, bool> toggles = new();

    public ToggleRegistry()
    {
    }

    public static ToggleRegistry Instance
    {
        get
        {
            return instance ?? (instance = new());
        }
    }

    public bool this[string propertyPath]
    {
        get
        {
            return !toggles.ContainsKey(propertyPath) || toggles[propertyPath];
        }
        set
        {
            // Setting a path overwrites any earlier value stored for it.
            toggles[propertyPath] = value;
        }
    }
}
