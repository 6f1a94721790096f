/*
 * Declares an attribute for constructors, methods and properties that holds a ProviderInfo value
 * given in the constructor and returns it through GetProvider.
 */
using System;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ProviderAttribute : Attribute
{
    private readonly ProviderInfo m_provider;

    public ProviderAttribute(ProviderInfo provider)
    {
        m_provider = provider;
    }

    public ProviderInfo GetProvider()
    {
        return m_provider;
    }
}
