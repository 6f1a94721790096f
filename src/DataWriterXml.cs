/*
 * Declares two marker attributes: one that carries no data and applies to methods and properties,
 * and one that applies to classes, parameters and generic parameters and records an access level
 * and a scope kind, both fixed when it is constructed.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ReportMemberAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter | AttributeTargets.GenericParameter)]
public sealed class AccessScopeAttribute : Attribute
{
    public AccessScopeAttribute(AccessLevel accessLevel, ScopeKind scopeKind)
    {
        _accessLevel = accessLevel;
        _scopeKind = scopeKind;
    }

    /// <summary>
    /// With no arguments the values are FullControl and Folder, and each one-argument constructor
    /// fills in the other value with that same default.
    /// </summary>
    public AccessScopeAttribute() : this(AccessLevel.FullControl, ScopeKind.Folder)
    {
    }

    public AccessScopeAttribute(AccessLevel accessLevel) : this(accessLevel, ScopeKind.Folder)
    {
    }

    public AccessScopeAttribute(ScopeKind scopeKind) : this(AccessLevel.FullControl, scopeKind)
    {
    }

    private readonly AccessLevel _accessLevel;
    private readonly ScopeKind _scopeKind;

    [Capability]
    public AccessLevel Scope => _accessLevel;

    [Capability]
    public ScopeKind Level => _scopeKind;
}
