/*
 * Turns a byte count into short readable text by scaling it by powers of 1024 to the largest unit
 * that does not exceed the count. Below 10 of a unit it shows two decimals, below 100 one decimal,
 * and otherwise none, always truncating rather than rounding.
 */
using System;
using System.Globalization;

namespace PermissionsReporter.Core.Utility;

public static class ByteSizeFormatter
{
    private static readonly string[] Units = ["bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"];

    public static string FormatByteSize(long byteCount)
    {
        // Zero and negative counts both give N/A instead of a number.
        if (byteCount < 0 || byteCount == 0)
        {
            return "N/A";
        }

        if (byteCount < 1024)
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} bytes", byteCount);
        }

        var unitSize = 1L;
        var unitIndex = 0;
        // Steps up one unit while the next power of 1024 still fits in the count; 1536 stops at a
        // unit size of 1024, index 1, which is KB.
        while (unitIndex < Units.Length - 1)
        {
            var nextUnitSize = unitSize * 1024L;
            if (byteCount < nextUnitSize)
            {
                break;
            }

            unitSize = nextUnitSize;
            unitIndex++;
        }

        var wholePart = byteCount / unitSize;
        var remainder = byteCount % unitSize;
        var fractionalDigits = 0;
        if (wholePart < 10L)
        {
            fractionalDigits = 2;
        }
        else if (wholePart < 100L)
        {
            fractionalDigits = 1;
        }

        switch (fractionalDigits)
        {
            case > 0:
                var scale = (long)Math.Pow(10.0, fractionalDigits);
                // Integer division scales the remainder to the chosen digit count, so digits
                // truncate; for 1100 bytes, remainder 76 gives 7600/1024 = 7, padded to 07, which
                // yields 1.07 KB.
                var text = (remainder * scale / unitSize).ToString(CultureInfo.CurrentCulture).PadLeft(fractionalDigits, '0');
                return string.Format(CultureInfo.CurrentCulture, "{0}.{1} {2}", wholePart, text, Units[unitIndex]);
            default:
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", wholePart, Units[unitIndex]);
        }
    }
}
