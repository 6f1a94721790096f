using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static class BufferAccess
{
    /// <summary>
    /// Creates a <see cref="ReadOnlySpan{TElement}"/> over the first <paramref name="length"/> elements
    /// of <paramref name="source"/>.
    /// </summary>
    internal static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer source, int length)
    {
#pragma warning disable CS8500
        // Reinterprets the start of the buffer as TElement and spans length elements from it;
        // nothing here checks that length fits inside TBuffer, so callers must keep it within
        // bounds.
        return MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<TBuffer, TElement>(ref System.Runtime.CompilerServices.Unsafe.AsRef(in source)), length);
#pragma warning restore CS8500
    }

    /// <summary>
    /// Returns a reference to the element at <paramref name="index"/> in <paramref name="buf"/>.
    /// </summary>
    internal static ref TElement ElementRef<TBuffer, TElement>(ref TBuffer buf, int index) => ref Unsafe.Add<TElement>(ref Unsafe.As<TBuffer, TElement>(ref buf), index);
}
