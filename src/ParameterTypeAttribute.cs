/*
 * Attaches a DynamicObjectColumnAttributeValue to a method parameter. GetTargetType returns
 * exactly the value given to the constructor, which cannot change afterwards.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterTypeAttribute : Attribute
{
    private readonly DynamicObjectColumnAttributeValue _colTypeVal;

    public ParameterTypeAttribute(DynamicObjectColumnAttributeValue dynamicObjectColumnAttributeValue)
    {
        _colTypeVal = dynamicObjectColumnAttributeValue;
    }

    public DynamicObjectColumnAttributeValue GetTargetType()
    {
        return _colTypeVal;
    }
}
