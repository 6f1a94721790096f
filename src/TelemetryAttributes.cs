/*
 * Declares attributes that each keep one constructor argument in a readonly field and expose it
 * through a getter: a parameter label, a display name, help text, an on/off toggle and a
 * repeatable alias.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class LabelAttribute : Attribute
{
    private readonly string _label;

    /// <summary>
    /// Used without arguments, Label stays null.
    /// </summary>
    public LabelAttribute()
    {
    }

    public LabelAttribute([GeneralFlag] [Label] string label)
    {
        _label = label;
    }

    [MarkerAttribute2]
    public string Label
    {
        get { return _label; }
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class DisplayNameAttribute : Attribute
{
    private readonly string _name;

    public DisplayNameAttribute([GeneralFlag] string name)
    {
        _name = name;
    }

    [GeneralFlag]
    public string Name
    {
        get { return _name; }
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class HelpTextAttribute : Attribute
{
    private readonly string _helpText;

    /// <summary>
    /// Used without arguments, HelpText stays null.
    /// </summary>
    public HelpTextAttribute()
    {
    }

    public HelpTextAttribute([GeneralFlag] string helpText)
    {
        _helpText = helpText;
    }

    [MarkerAttribute2]
    public string HelpText
    {
        get { return _helpText; }
    }
}

[AttributeUsage(AttributeTargets.All)]
public sealed class ToggleAttribute : Attribute
{
    private readonly bool _value;

    public ToggleAttribute(bool value)
    {
        _value = value;
    }

    /// <summary>
    /// A bare [Toggle] means enabled, since it chains to the bool constructor with true.
    /// </summary>
    public ToggleAttribute()
        : this(true)
    {
    }

    public bool IsEnabled()
    {
        return _value;
    }
}

/// <summary>
/// AllowMultiple lets several aliases be stacked on the same assembly, property or field, each
/// instance holding one alias.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public sealed class AliasAttribute : Attribute
{
    private readonly string alias;

    public AliasAttribute([GeneralFlag] string alias)
    {
        this.alias = alias;
    }

    [GeneralFlag]
    public string Alias
    {
        get { return alias; }
    }
}
