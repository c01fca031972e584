using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Gml.Launcher.Views.Components;
using Sentry;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Загружает картинку по адресу и ставит её в BackgroundComponent или Image.
/// </summary>
public class AsyncStreamToImageLoader
{
    private static readonly HttpClient Http = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<AsyncStreamToImageLoader, Control, string?>("Source");

    static AsyncStreamToImageLoader()
    {
        SourceProperty.Changed.AddClassHandler<Control>((control, _) => StartLoading(control));
    }

    private AsyncStreamToImageLoader()
    {
    }

    public static string? GetSource(Control control) => control.GetValue(SourceProperty);

    public static void SetSource(Control control, string? value) => control.SetValue(SourceProperty, value);

    // Fire and forget: LoadAsync reports its own failures.
    private static void StartLoading(Control control) => _ = LoadAsync(control);

    /// <summary>
    /// Скачивает картинку; null, если адрес не http(s) или загрузка не удалась.
    /// </summary>
    internal static async Task<Bitmap?> DownloadAsync(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme is not ("http" or "https"))
        {
            return null;
        }

        try
        {
            var bytes = await Http.GetByteArrayAsync(uri);
            return await Task.Run(() => new Bitmap(new MemoryStream(bytes)));
        }
        catch (Exception exception)
        {
            SentrySdk.CaptureException(exception);
            return null;
        }
    }

    private static async Task LoadAsync(Control control)
    {
        var url = GetSource(control);
        var bitmap = await DownloadAsync(url);

        // A newer address may have been set while this one was loading.
        if (bitmap is null || GetSource(control) != url)
        {
            return;
        }

        switch (control)
        {
            case BackgroundComponent background:
                background.Source = bitmap;
                break;
            case Image image:
                image.Source = bitmap;
                break;
        }
    }
}
