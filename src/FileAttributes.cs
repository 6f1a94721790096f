/*
 * Declares three marker attributes with no data or behaviour of their own. Each AttributeUsage
 * limits where it may be applied: DataFlagAttribute on methods, properties, fields and parameters;
 * ParameterFlagAttribute2 on parameters only; TypeOrMethodFlagAttribute on classes and methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class DataFlagAttribute : Attribute
{
    public DataFlagAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterFlagAttribute2 : System.Attribute
{
    public ParameterFlagAttribute2()
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class TypeOrMethodFlagAttribute : System.Attribute
{
    public TypeOrMethodFlagAttribute()
    {
    }
}
