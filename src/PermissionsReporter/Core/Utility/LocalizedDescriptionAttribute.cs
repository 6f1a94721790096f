using System.ComponentModel;
using System.Reflection;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// A description read from a resource class: the public static string property named
/// <c>resourceName</c> of <c>resourceType</c>, looked up each time so it follows the current
/// UI culture. Code that reads <see cref="DescriptionAttribute.Description"/> gets that text.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
{
    private readonly PropertyInfo? _property;

    public LocalizedDescriptionAttribute(string resourceName, Type resourceType)
    {
        ResourceName = resourceName;
        ResourceType = resourceType;
        _property = resourceType.GetProperty(resourceName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
    }

    public string ResourceName { get; }

    public Type ResourceType { get; }

    /// <summary>
    /// A resource class without such a property gives the resource name itself.
    /// </summary>
    public override string Description => _property != null ? (string?)_property.GetValue(null) ?? string.Empty : ResourceName;
}
