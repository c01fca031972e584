/*
 * Multi-value converter that looks up the mod's name in the page's ModsDetails and returns the
 * stored description. Fewer than two values, wrong types, no entry or a blank description all
 * yield the fixed placeholder text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Gml.Launcher.ViewModels.Pages;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Описание мода со страницы модов. Значения: [мод, страница].
/// </summary>
public class ModsDescriptionConverter : IMultiValueConverter
{
    private const string NoDescription = "Описание отсутствует";

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count > 1 && values[0] is ExternalModReadDto mod && values[1] is ModsPageViewModel page
            && page.ModsDetails.TryGetValue(mod.Name, out var details)
            && !string.IsNullOrWhiteSpace(details.Description))
        {
            return details.Description;
        }

        return NoDescription;
    }
}
