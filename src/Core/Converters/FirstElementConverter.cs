/*
 * One-way converter that returns the first item of any enumerable value. It returns null when the
 * value is not enumerable or is empty, and XAML uses it inline as a markup extension.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Первый элемент коллекции или null.
/// </summary>
public class FirstElementConverter : MarkupExtension, IValueConverter
{
    // Lets XAML use it as {converters:FirstElementConverter}.
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A string is enumerable too, so "abc" gives the character 'a'.
        return value is IEnumerable items ? items.Cast<object?>().FirstOrDefault() : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
