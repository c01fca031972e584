using System;
using System.Collections;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Есть ли в коллекции хотя бы один элемент.
/// </summary>
public class HasElementsConverter : MarkupExtension, IValueConverter
{
    // Lets XAML use it as {converters:HasElementsConverter}.
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is IEnumerable items && items.GetEnumerator().MoveNext();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
