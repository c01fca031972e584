using System;
using Avalonia.Controls;
using Avalonia.Platform;
using Sentry;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Оформление окон лаунчера.
/// </summary>
public class LauncherTheme
{
    private static readonly Uri IconUri = new("avares://Lorlevo Launcher/Assets/Images/icon.png");

    public static LauncherTheme Current { get; } = new();

    /// <summary>
    /// Устанавливает окну иконку лаунчера.
    /// </summary>
    public void AttachWindowIcon(Window window)
    {
        try
        {
            using var stream = AssetLoader.Open(IconUri);
            window.Icon = new WindowIcon(stream);
        }
        catch (Exception exception)
        {
            // A missing icon must not keep the window from opening.
            SentrySdk.CaptureException(exception);
        }
    }
}
