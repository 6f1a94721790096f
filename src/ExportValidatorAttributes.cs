/*
 * Declares custom attributes that carry metadata for methods, parameters, properties, fields and
 * types. Some are pure markers with no data. Others store what they are given and return it
 * unchanged: a type or a help text through the constructor, a bool read through GetEnabled, or a
 * name, order and description set as named properties. Each AttributeUsage line sets where the
 * attribute may be placed and whether it may repeat.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public sealed class MarkedMethodAttribute : System.Attribute
{
    public MarkedMethodAttribute()
    {
    }
}

/// <summary>
/// AllowMultiple lets one method or parameter carry several of these. Because the constructor takes
/// no arguments, Name, Order and Description are given as named arguments, and Order stays 0 when
/// it is not set.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
public sealed class ParameterInfoAttribute : System.Attribute
{
    private string? mName;
    private int mOrder;
    private string? mDescription;

    public ParameterInfoAttribute()
    {
    }

    #region Public Properties

    [MarkerAttribute2]
    public string? Name
    {
        get
        {
            return mName;
        }
        set
        {
            mName = value;
        }
    }

    public int Order
    {
        get
        {
            return mOrder;
        }
        set
        {
            mOrder = value;
        }
    }

    [MarkerAttribute2]
    public string? Description
    {
        get
        {
            return mDescription;
        }
        set
        {
            mDescription = value;
        }
    }

    #endregion
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class PropertyMarkerAttribute2 : System.Attribute
{
    public PropertyMarkerAttribute2()
    {
    }
}

/// <summary>
/// AllowMultiple lets one class list several target types. The attribute is applied to its own
/// class with typeof(System.Attribute).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
[AttributeType(typeof(System.Attribute))]
public sealed class AttributeTypeAttribute : System.Attribute
{
    #region Fields and Constructors

    private readonly System.Type mTargetType;

    public AttributeTypeAttribute([GeneralFlag] System.Type targetType)
    {
        // The type is stored without a check, so a null argument comes back as a null TargetType.
        mTargetType = targetType;
    }

    #endregion

    #region Public Properties

    [GeneralFlag]
    public System.Type TargetType
    {
        get
        {
            return mTargetType;
        }
    }

    #endregion
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class ToggleAttribute2 : System.Attribute
{
    #region Fields and Constructors

    private readonly bool mEnabled;

    /// <summary>
    /// The flag is fixed at construction and is read only through GetEnabled, since there is no
    /// property for it.
    /// </summary>
    public ToggleAttribute2(bool enabled)
    {
        mEnabled = enabled;
    }

    #endregion

    #region Public Methods

    public bool GetEnabled()
    {
        return mEnabled;
    }

    #endregion
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class HelpTextAttribute3 : System.Attribute
{
    #region Fields and Constructors

    private readonly string? mHelpText;

    /// <summary>
    /// With this constructor HelpText stays null.
    /// </summary>
    public HelpTextAttribute3()
    {
    }

    public HelpTextAttribute3([GeneralFlag] string helpText)
    {
        mHelpText = helpText;
    }

    #endregion

    #region Public Properties

    [MarkerAttribute2]
    public string? HelpText
    {
        get
        {
            return mHelpText;
        }
    }

    #endregion
}

/// <summary>
/// A marker with no data that may be placed once on a class, struct or interface.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public sealed class TypeMarkerAttribute : System.Attribute
{
    public TypeMarkerAttribute()
    {
    }
}
