using System;
using System.Collections.Generic;

/// <summary>
/// Nulls come first when ascending and last when descending; the key extractor is only called on
/// non-null items.
/// </summary>
internal sealed class KeyComparer<T>(Func<T, object> keyExtractor, bool ascending) : IComparer<T>
{
    public int Compare(T? x, T? y)
    {
        // Handle null cases
        if (Equals(x, null) && Equals(y, null))
        {
            return 0;
        }
        if (x is null)
        {
            return ascending ? -1 : 1;
        }
        if (y is null)
        {
            return ascending ? 1 : -1;
        }

        // Extract keys
        object keyX = keyExtractor(x);
        object keyY = keyExtractor(y);

        // Specific pattern matches for all key variations
        int result = (keyX, keyY) switch
        {
            // String comparisons
            (string s1, string s2) => string.CompareOrdinal(s1, s2),
            // Numeric comparisons
            (int i1, int i2) => i1.CompareTo(i2),
            (long l1, long l2) => l1.CompareTo(l2),
            // DateTime comparison
            (DateTime d1, DateTime d2) => d1.CompareTo(d2),
            // Boolean comparison
            (bool b1, bool b2) => b1.CompareTo(b2),
            // Default comparison for mixed or unsupported types
            _ => Comparer<object>.Default.Compare(keyX, keyY)

        };

        // Negating the result flips every pair, including the null cases above.
        return ascending ? result : -result; // Reverse for descending order
    }
}
