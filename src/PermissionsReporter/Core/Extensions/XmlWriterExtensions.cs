using System.Globalization;
using System.Xml;

namespace PermissionsReporter.Core.Extensions;

/// <summary>
/// Typed element writers for the XML report and the export configuration. Values are written in the
/// forms the readers parse back: XML booleans, invariant numbers, and dates as ticks; a null value
/// gives an empty element.
/// </summary>
public static class XmlWriterExtensions
{
    public static void WriteElementBool(this XmlWriter writer, string localName, bool value)
    {
        writer.WriteElementString(localName, XmlConvert.ToString(value));
    }

    public static void WriteElementInt(this XmlWriter writer, string localName, int value)
    {
        writer.WriteElementString(localName, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void WriteElementByte(this XmlWriter writer, string localName, byte value)
    {
        writer.WriteElementString(localName, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void WriteNullableBool(this XmlWriter writer, string localName, bool? value)
    {
        writer.WriteElementString(localName, value.HasValue ? XmlConvert.ToString(value.Value) : string.Empty);
    }

    public static void WriteNullableDateTime(this XmlWriter writer, string localName, DateTime? value)
    {
        writer.WriteElementString(localName,
            value.HasValue ? value.Value.Ticks.ToString(CultureInfo.InvariantCulture) : string.Empty);
    }
}
