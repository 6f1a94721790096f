/// <summary>
/// Marks a method parameter.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterMarkerAttribute : Attribute
{
}
