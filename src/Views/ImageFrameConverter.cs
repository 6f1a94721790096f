/*
 * Converts an image value into one of its frames for binding, choosing the frame whose width best
 * fits a width given as the converter parameter. A BitmapFrame that belongs to a decoder is
 * resolved against that decoder's frames. Any other value is turned into an application pack URI,
 * decoded lazily, and passed through the same selection. The conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Views;

public sealed class ImageFrameConverter : IValueConverter
{
    public ImageFrameConverter()
    {

    }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A missing or blank parameter gives width 0, so the smallest frame is chosen; a
        // non-numeric parameter makes ToInt32 throw.
        int width = string.IsNullOrWhiteSpace(parameter?.ToString()) ? 0 : System.Convert.ToInt32(parameter);
        if (value is BitmapFrame bitmapFrame)
        {
            // A frame without a decoder cannot offer alternative sizes, so it is returned as it
            // is.
            return bitmapFrame.Decoder is BitmapDecoder decoder ? SelectFrame(decoder.Frames, width) : bitmapFrame;
        }

        string? strValue = value?.ToString()?.Trim();
        if (string.IsNullOrWhiteSpace(strValue))
        {
            return null;
        }

        // Relative resource paths get the application pack prefix; values that already carry it
        // are left unchanged.
        if (!strValue.StartsWith("pack://application:,,,"))
        {
            strValue = "pack://application:,,," + strValue;
        }
        BitmapDecoder icoSource = BitmapDecoder.Create(new Uri(strValue), BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnDemand);

        return SelectFrame(icoSource.Frames, width);
    }

    private static BitmapFrame? SelectFrame(IEnumerable<BitmapFrame> bitmapFrames, int width)
    {
        List<BitmapFrame> allFrames = bitmapFrames.ToList();
        // Picks the widest frame not wider than the target. With frame widths 16, 32 and 48 and
        // width 40, the result is 32.
        BitmapFrame? frame = allFrames.Where(f => f.Width <= width)
                                      .OrderByDescending(f => f.Width)
                                      .FirstOrDefault();
        // With widths 16, 32 and 48 and width 8, no frame qualifies, so the narrowest (16) is
        // used; with no frames at all the result is null.
        frame ??= allFrames.OrderBy(f => f.Width).FirstOrDefault();   // The resource doesn't contain a frame that small.

        return frame;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
