using PermissionsReporter.Model;
using System;
using System.Security.AccessControl;

/// <summary>
/// Holds a named callback delegate together with an optional tag.
/// </summary>
/// <param name="type">The name of this callback.</param>
/// <param name="converter">The callback delegate.</param>
/// <param name="implicitConverter">The optional tag.</param>
public sealed class NamedCallback(string type, Delegate converter, object? implicitConverter = null)
{
    /// <summary>
    /// A null delegate is rejected here, so Cast never has to check for one; the name and tag may
    /// be null.
    /// </summary>
    private readonly Delegate _converter = converter ?? throw new ArgumentNullException(nameof(converter));
    private readonly string _type = type;
    private readonly object? _implicitConverter = implicitConverter;

    /// <summary>
    /// Gets the name of this callback.
    /// </summary>
    /// <returns>The name.</returns>
    public string GetName() => _type;

    /// <summary>
    /// Gets the tag associated with this instance.
    /// </summary>
    public object? Tag => _implicitConverter;

    /// <summary>
    /// Invokes the callback delegate with the given arguments.
    /// </summary>
    /// <param name="args">The arguments to pass.</param>
    /// <returns>The result of the callback.</returns>
    public object? Cast(object?[] args) => _converter.DynamicInvoke(args);
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class ExcludeAttribute : Attribute { }

/// <summary>
/// Filter view model for a file system rights value.
/// </summary>
public sealed class FileRightsFilter(FilterRule filter) : FilterRuleViewModel2(filter)
{
    public FileSystemRights AdvancedPermissions
    {
        // An unset filter value reads back as FullControl, so a new filter starts out matching the
        // widest rights value.
        get => (FileSystemRights)(filterRule.FilterValue.Value ?? FileSystemRights.FullControl);
        set
        {
            // Comparing boxed values by reference means any assignment that reaches this point
            // stores a new box and raises the change notification.
            if (filterRule.FilterValue.Value != (object)value)
            {
                filterRule.FilterValue.Value = value;
                OnPropertyChanged(nameof(AdvancedPermissions));
            }
        }
    }
}
