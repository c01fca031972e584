/*
 * One-way converter that turns base64 text, plain or in a data URI, into a Bitmap, and gives null
 * for non-strings, blank strings and data that can't be decoded.
 */
using System;
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Sentry;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Картинка из строки base64.
/// </summary>
public class Base64ToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string base64 || string.IsNullOrWhiteSpace(base64))
        {
            return null;
        }

        try
        {
            // Data URIs carry a "data:image/png;base64," prefix before the data.
            var comma = base64.IndexOf(',');
            // For "data:image/png;base64,AAA" the slice starts after the first comma and gives
            // "AAA"; text without a comma is decoded whole.
            var bytes = System.Convert.FromBase64String(comma >= 0 ? base64[(comma + 1)..] : base64);
            return new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception exception)
        {
            // Bad base64 and bad image bytes both end here, so the binding gets null instead of an
            // exception.
            SentrySdk.CaptureException(exception);
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
