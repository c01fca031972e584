/*
 * Wraps news HTML in a div whose inline text colour comes from the theme's ContentColor resource,
 * looked up for the app's active theme variant on every conversion. When there is no app or no
 * such resource, or the resource is neither a solid brush nor a Color, a fixed fallback colour is
 * used.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Оборачивает HTML новости, чтобы текст был цвета ContentColor из темы.
/// </summary>
public class NewsContentColorConverter : MarkupExtension, IValueConverter
{
    private static readonly Color FallbackColor = Color.Parse("#A9B3AD");

    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-strings and empty strings pass through untouched.
        if (value is not string html || string.IsNullOrEmpty(html))
        {
            return value;
        }

        var color = GetContentColor();
        // Only R, G and B are written, two hex digits each, so alpha is dropped: R=16, G=32, B=255
        // gives "#1020FF".
        return $"<div style=\"color:#{color.R:X2}{color.G:X2}{color.B:X2}\">{html}</div>";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static Color GetContentColor()
    {
        var app = Application.Current;
        if (app is not null && app.TryGetResource("ContentColor", app.ActualThemeVariant, out var resource))
        {
            switch (resource)
            {
                case ISolidColorBrush brush:
                    return brush.Color;
                case Color color:
                    return color;
            }
        }

        return FallbackColor;
    }
}
