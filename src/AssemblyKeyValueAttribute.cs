/*
 * Assembly-level attribute that can be applied more than once and stores two strings; the
 * constructor's declaringType argument becomes Value.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblyKeyValueAttribute : Attribute {
    public AssemblyKeyValueAttribute([GeneralFlag] string type, [GeneralFlag] string declaringType) {
        Type = type;
        Value = declaringType;
    }

    [GeneralFlag] public string Type { get; }
    [GeneralFlag] public string Value { get; }
}
