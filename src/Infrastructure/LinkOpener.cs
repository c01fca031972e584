using System;
using System.Diagnostics;
using Sentry;

namespace Gml.Launcher.Infrastructure;

/// <summary>
/// Открывает ссылки в браузере системы.
/// </summary>
public static class LinkOpener
{
    public static void Open(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return;

        try
        {
            // UseShellExecute hands the address to the system's handler (xdg-open, open, explorer).
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
        }
    }
}
