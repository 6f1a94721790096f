using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A read-only list of exactly one item, for calls that take a sequence when there is one
/// element to hand over.
/// </summary>
public sealed class SingleItemList<T>(T item) : IReadOnlyList<T>
{
    public T this[int index] => index == 0 ? item : throw new System.ArgumentOutOfRangeException(nameof(index));

    public int Count => 1;

    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
