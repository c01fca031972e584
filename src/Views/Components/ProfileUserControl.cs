using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Gml.Launcher.Core.Converters;

namespace Gml.Launcher.Views.Components;

/// <summary>
/// Карточка игрока: голова скина, имя и вложенное содержимое.
/// </summary>
public class ProfileUserControl : ContentControl
{
    public static readonly StyledProperty<string?> UserNameProperty =
        AvaloniaProperty.Register<ProfileUserControl, string?>(nameof(UserName));

    public static readonly StyledProperty<string?> SkinUrlProperty =
        AvaloniaProperty.Register<ProfileUserControl, string?>(nameof(SkinUrl));

    public ProfileUserControl()
    {
        Template = new FuncControlTemplate<ProfileUserControl>(BuildTemplate);
    }

    /// <summary>
    /// Имя игрока.
    /// </summary>
    public string? UserName
    {
        get => GetValue(UserNameProperty);
        set => SetValue(UserNameProperty, value);
    }

    /// <summary>
    /// Адрес файла скина.
    /// </summary>
    public string? SkinUrl
    {
        get => GetValue(SkinUrlProperty);
        set => SetValue(SkinUrlProperty, value);
    }

    private static Control BuildTemplate(ProfileUserControl control, INameScope scope)
    {
        var head = new Image { Width = 96, Height = 96, Stretch = Stretch.Fill };
        // The face is 8x8 pixels: keep it blocky instead of blurred.
        RenderOptions.SetBitmapInterpolationMode(head, Avalonia.Media.Imaging.BitmapInterpolationMode.None);
        head.Bind(AsyncSkinHeadLoader.UserNameProperty, control.GetObservable(UserNameProperty));
        head.Bind(AsyncSkinHeadLoader.SourceProperty, control.GetObservable(SkinUrlProperty));

        var headFrame = new Border
        {
            Width = 112,
            Height = 112,
            CornerRadius = new CornerRadius(16),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = head
        };
        headFrame.Bind(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryTransparentColor"));
        headFrame.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BadgeBorder"));

        var name = new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.ExtraBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        name.Bind(TextBlock.TextProperty, control.GetObservable(UserNameProperty));
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("HeadlineColor"));

        var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
        presenter.Bind(ContentPresenter.ContentProperty, control.GetObservable(ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, control.GetObservable(ContentTemplateProperty));
        presenter.RegisterInNameScope(scope);

        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(18),
            Child = new StackPanel { Spacing = 14, Children = { headFrame, name, presenter } }
        };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("CardGradient"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("FrameBackgroundBorderColor"));
        return card;
    }
}
