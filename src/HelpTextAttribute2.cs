/*
 * Declares an attribute for constructors, methods, properties and delegates that holds one text
 * string, set in the constructor and exposed read-only.
 */
using System;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
public sealed class HelpTextAttribute2 : Attribute
{
    private readonly string m_text;

    public HelpTextAttribute2([GeneralFlag] string text)
    {
        m_text = text;
    }

    [GeneralFlag]
    public string Text => m_text;
}
