/*
 * Declares an assembly attribute that can be applied many times and holds one name string, set in
 * the constructor and exposed read-only.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblyLabelAttribute : Attribute
{
    private readonly string m_name;

    public AssemblyLabelAttribute([GeneralFlag] string name)
    {
        m_name = name;
    }

    [GeneralFlag]
    public string Name => m_name;
}
