using System;

/// <summary>
/// Marker attribute for fields, properties and parameters
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
public sealed class MarkerAttribute : Attribute
{
}
