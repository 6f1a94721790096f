using System.IO;
using System.Runtime.Serialization;

namespace PermissionsReporter.Core.Extensions;

public static class DeepCopyExtensions
{
    /// <summary>
    /// Copies an object graph by writing it with the DataContractSerializer and reading it back, so
    /// the copy holds exactly what a save and load would keep: members marked IgnoreDataMember are
    /// left at what the constructor (or nothing, for a [DataContract] type) sets. Object references
    /// are preserved, so graphs with back links (a rule and its parent group) copy as one graph.
    /// </summary>
    public static T DeepCopy<T>(this T source)
    {
        if (source is null)
        {
            return source;
        }

        DataContractSerializer serializer = new(source.GetType(), new DataContractSerializerSettings
        {
            MaxItemsInObjectGraph = int.MaxValue,
            PreserveObjectReferences = true
        });
        using MemoryStream stream = new();
        serializer.WriteObject(stream, source);
        stream.Position = 0;
        return (T)serializer.ReadObject(stream)!;
    }
}
