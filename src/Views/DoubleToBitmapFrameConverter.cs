using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Views;

public sealed class DoubleToBitmapFrameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A blank or missing parameter gives width 0, which normally matches no frame and so falls
        // back to the narrowest one.
        var requestedWidth = string.IsNullOrWhiteSpace(parameter?.ToString()) ? 0 : System.Convert.ToInt32(parameter);
        var absoluteUri = value?.ToString()?.Trim();

        if (string.IsNullOrWhiteSpace(absoluteUri))
        {
            return null;
        }

        if (!absoluteUri.StartsWith("https://"))
        {
            absoluteUri = $"https://localhost/{absoluteUri}";
        }

        var bitmapDecoder = BitmapDecoder.Create(new Uri(absoluteUri), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);

        // With frames 16, 32 and 64 wide, a parameter of 40 picks 32 and a parameter of 8 falls
        // back to 16.
        var bestFrame = bitmapDecoder.Frames.Where(bf => bf.Width <= requestedWidth).OrderByDescending(frame => frame.Width).FirstOrDefault();
        if (bestFrame is null)
        {
            bestFrame = bitmapDecoder.Frames.OrderBy(frame => frame.Width).FirstOrDefault();
        }

        return bestFrame;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
