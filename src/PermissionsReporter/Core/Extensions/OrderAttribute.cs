/*
 * Field attribute holding an integer sort key that OrderEnum uses.
 */
namespace PermissionsReporter.Core.Extensions;

[AttributeUsage(AttributeTargets.Field)]
public sealed class OrderAttribute : Attribute
{
    public readonly int Order;

    public OrderAttribute(int order)
    {
        Order = order;
    }
}
