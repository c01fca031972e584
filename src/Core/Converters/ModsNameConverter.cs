/*
 * Multi-value converter that picks a mod's display name: the page's stored title when one exists
 * and isn't blank, otherwise the mod's own Name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Gml.Launcher.ViewModels.Pages;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Название мода: заголовок со страницы модов, иначе имя самого мода. Значения: [мод, страница].
/// </summary>
public class ModsNameConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // A missing or non-mod first value gives an empty string rather than null.
        if (values.Count < 1 || values[0] is not ExternalModReadDto mod)
        {
            return string.Empty;
        }

        // The page is optional: with only the mod bound, the result is mod.Name.
        if (values.Count > 1 && values[1] is ModsPageViewModel page
            && page.ModsDetails.TryGetValue(mod.Name, out var details)
            && !string.IsNullOrWhiteSpace(details.Title))
        {
            return details.Title;
        }

        return mod.Name;
    }
}
