using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace Gml.Launcher.Core.Converters;

/// <summary>
/// Загружает скин по адресу и показывает в Image лицо игрока.
/// </summary>
public class AsyncSkinHeadLoader
{
    public static readonly AttachedProperty<string?> UserNameProperty =
        AvaloniaProperty.RegisterAttached<AsyncSkinHeadLoader, Image, string?>("UserName");

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<AsyncSkinHeadLoader, Image, string?>("Source");

    static AsyncSkinHeadLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, _) => StartLoading(image));
    }

    private AsyncSkinHeadLoader()
    {
    }

    public static string? GetUserName(Image image) => image.GetValue(UserNameProperty);

    public static void SetUserName(Image image, string? value) => image.SetValue(UserNameProperty, value);

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    // Fire and forget: LoadAsync reports its own failures.
    private static void StartLoading(Image image) => _ = LoadAsync(image);

    private static async Task LoadAsync(Image image)
    {
        var url = GetSource(image);
        var skin = await AsyncStreamToImageLoader.DownloadAsync(url);

        // A newer address may have been set while this one was loading.
        if (skin is null || GetSource(image) != url)
        {
            return;
        }

        // The face is 8x8 at (8, 8) on a 64-wide skin; HD skins scale both.
        var scale = Math.Max(1, skin.PixelSize.Width / 64);
        RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.None);
        image.Source = new CroppedBitmap(skin, new PixelRect(8 * scale, 8 * scale, 8 * scale, 8 * scale));
    }
}
