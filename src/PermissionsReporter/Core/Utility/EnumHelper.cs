using System.ComponentModel;
using System.Reflection;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Reads the attributes placed on enum members, above all their (localized) descriptions.
/// </summary>
public static class EnumHelper
{
    /// <summary>
    /// The attribute of type T on the enum member that has this value, or null when the value has
    /// no member of its own or the member carries no such attribute.
    /// </summary>
    public static T? GetAttribute<T>(this Enum value) where T : Attribute
    {
        string? name = Enum.GetName(value.GetType(), value);
        return name == null ? null : value.GetType().GetField(name)?.GetCustomAttribute<T>(false);
    }

    /// <summary>
    /// The description of the enum member (its <see cref="DescriptionAttribute"/>, which
    /// <see cref="LocalizedDescriptionAttribute"/> fills from the resources); the member name when
    /// it has none or the text is empty. A [Flags] value that is no member of its own is
    /// described by its set members joined with " / " when <paramref name="combineFlags"/> is
    /// true, else by its name. A null value gives null.
    /// </summary>
    public static string GetEnumDescription(this Enum value, bool combineFlags = true)
    {
        if (value == null)
        {
            return null!;
        }

        Type type = value.GetType();
        if (Enum.IsDefined(type, value))
        {
            string? description = value.GetAttribute<DescriptionAttribute>()?.Description;
            return string.IsNullOrEmpty(description) ? value.ToString() : description;
        }

        if (combineFlags && type.IsDefined(typeof(FlagsAttribute), false))
        {
            ulong bits = Convert.ToUInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            var parts = new List<string>();
            foreach (Enum flag in Enum.GetValues(type))
            {
                ulong flagBits = Convert.ToUInt64(flag, System.Globalization.CultureInfo.InvariantCulture);
                // Only single-bit members are listed, so a combined member is not named twice.
                if (flagBits != 0 && (flagBits & (flagBits - 1)) == 0 && (bits & flagBits) == flagBits)
                {
                    parts.Add(flag.GetEnumDescription());
                }
            }

            if (parts.Count > 0)
            {
                return string.Join(" / ", parts);
            }
        }

        return value.ToString();
    }
}
