/*
 * Returns an enum's values sorted by each field's Order attribute, with 0 for fields that have
 * none.
 */
using System.Reflection;

namespace PermissionsReporter.Core.Extensions;

public static class EnumExtensions
{
    public static T[] OrderEnum<T>()
    {
        Type type = typeof(T);
        T[] formats =
        [
            .. Enum.GetValues(type).Cast<T>(),
        ];

        // Array.Sort sorts the key array and moves formats along with it. GetNames and GetValues
        // list fields in the same order.
        Array.Sort(
            Array.ConvertAll(Enum.GetNames(type), name => type.GetField(name).GetCustomAttribute<OrderAttribute>()?.Order ?? 0),
            formats);

        return formats;
    }
}
