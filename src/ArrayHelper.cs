using System;
using System.Runtime.InteropServices;

/// <summary>
/// Helper for reading the first element of an array.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelper
{
    /// <summary>
    /// Returns the first element in <paramref name="items"/>, or the default value when <paramref name="items"/> is empty.
    /// </summary>
    internal static T FirstOrDefault<T>(T?[]? items)
    {
        // A null array throws, unlike an empty array, which returns default.
        if (items == null)
        {
            throw new ArgumentNullException();
        }

        return items.Length == 0 ? default : items[0];
    }
}
