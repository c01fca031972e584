using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Добавляет к адресу меняющийся параметр, чтобы обновлённый файл не брался из кэша.
/// </summary>
public class NoiseStringAddConverter : MarkupExtension, IValueConverter
{
    // Lets XAML use it as {converters:NoiseStringAddConverter}.
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string url || string.IsNullOrEmpty(url))
        {
            return value;
        }

        var separator = url.Contains('?') ? '&' : '?';
        return $"{url}{separator}noise={DateTime.UtcNow.Ticks}";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
