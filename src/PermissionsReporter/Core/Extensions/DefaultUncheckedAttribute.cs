/*
 * Marker attribute for fields; it carries no data of its own.
 */
namespace PermissionsReporter.Core.Extensions;

[AttributeUsage(AttributeTargets.Field)]
public sealed class DefaultUncheckedAttribute : Attribute
{
}
