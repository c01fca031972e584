using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Gml.Client.Models;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Суммарный онлайн всех серверов профиля.
/// </summary>
public class SumServersOnlineConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var online = value is IEnumerable<ServerReadDto> servers ? servers.Sum(server => server.Online) : 0;
        return targetType == typeof(string) ? online.ToString(culture) : online;
    }

    // Run.Text binds two-way by default: the total is never written back to the profile.
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
