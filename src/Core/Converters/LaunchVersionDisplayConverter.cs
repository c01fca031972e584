/*
 * One-way converter that shows only the loader part of a launch version string and returns
 * anything else unchanged.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Data.Converters;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Версия загрузчика из строки запуска: "1.21.1-neoforge-21.1.77" -> "21.1.77".
/// </summary>
public class LaunchVersionDisplayConverter : IValueConverter
{
    /// <summary>
    /// The loader name must start the string or follow a hyphen, and the group takes everything
    /// after its own hyphen: "1.20.1-fabric-0.15.7" gives "0.15.7", "forge-47.2.0" gives "47.2.0",
    /// and "1.20.1" doesn't match, so it is shown as it is.
    /// </summary>
    private static readonly Regex LoaderVersion =
        new(@"(?:^|-)(?:neoforge|forge|fabric|quilt|liteloader)-(.+)$", RegexOptions.IgnoreCase);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string version)
        {
            // Non-string values pass through untouched.
            return value;
        }

        var match = LoaderVersion.Match(version);
        return match.Success ? match.Groups[1].Value : version;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
