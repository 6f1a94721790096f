using System;
using System.Buffers;

namespace PermissionsReporter.Core.Utility
{
    /// <summary>
    /// Enumerates the slices of a span that are separated by a delimiting value.
    /// </summary>
    /// <typeparam name="T">The element type of the span.</typeparam>
    public ref struct SpanSplitEnumerator<T>
        where T : IEquatable<T>
    {
        private ReadOnlySpan<T> _remaining;
        private readonly T _delimiter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpanSplitEnumerator{T}"/> struct.
        /// </summary>
        /// <param name="span">The span to enumerate.</param>
        /// <param name="delimiter">The delimiting value to create slices for.</param>
        public SpanSplitEnumerator(ReadOnlySpan<T> span, T delimiter)
        {
            _remaining = span;
            _delimiter = delimiter;
        }

        /// <summary>
        /// Gets the <see cref="ReadOnlySpan{T}"/> representing the current element.
        /// </summary>
        public ReadOnlySpan<T> Current
        {
            readonly get;
            internal set;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="SpanSplitEnumerator{T}"/>
        /// </summary>
        /// <returns>An <see cref="SpanSplitEnumerator{T}"/> that can be used to iterate through the <see cref="SpanSplitEnumerator{T}"/>.</returns>
        public readonly SpanSplitEnumerator<T> GetEnumerator() => this;

        /// <summary>
        /// Advances the enumerator to the next element in the <see cref="SpanSplitEnumerator{T}"/>.
        /// </summary>
        /// <returns><see langword="true"/> if the enumerator successfully advanced to the next element; <see langword="false"/> if the enumerator has
        /// advanced past the end of the <see cref="SpanSplitEnumerator{T}"/>.</returns>
        public bool MoveNext()
        {
            // Reading the field into a local lets the slicing below work on a copy and write the
            // field back only once per step.
            ReadOnlySpan<T> remaining = _remaining;
            // An empty input yields no slices at all, and a trailing delimiter produces no final
            // empty slice.
            if (remaining.IsEmpty)
            {
                return false;
            }

            int index = remaining.IndexOf(_delimiter);
            // No delimiter left means the rest is the last slice, so the field is emptied to end
            // the next call.
            if (index == -1 || index >= remaining.Length)
            {
                _remaining = ReadOnlySpan<T>.Empty;
                Current = remaining;
                return true;
            }

            // Adjacent delimiters give an empty slice here. For "a,,b" split on ',' the slices are
            // "a", "" and "b".
            Current = remaining.Slice(0, index);
            // Skipping index + 1 drops the delimiter itself, so it never appears at the start of a
            // slice.
            _remaining = remaining.Slice(index + 1);
            return true;
        }
    }
}
