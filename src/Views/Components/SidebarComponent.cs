using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using Gml.Client.Models;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Components;

namespace Gml.Launcher.Views.Components;

/// <summary>
/// Боковая панель: главная, список профилей, кабинет и выход.
/// </summary>
public class SidebarComponent : Border
{
    private static readonly Uri IconBaseUri = new("avares://Lorlevo Launcher/");

    public static readonly StyledProperty<ListViewModel?> ListViewModelProperty =
        AvaloniaProperty.Register<SidebarComponent, ListViewModel?>(nameof(ListViewModel));

    public static readonly StyledProperty<ICommand?> LogoutCommandProperty =
        AvaloniaProperty.Register<SidebarComponent, ICommand?>(nameof(LogoutCommand));

    public static readonly StyledProperty<ICommand?> HomeCommandProperty =
        AvaloniaProperty.Register<SidebarComponent, ICommand?>(nameof(HomeCommand));

    public static readonly StyledProperty<ICommand?> ProfileCommandProperty =
        AvaloniaProperty.Register<SidebarComponent, ICommand?>(nameof(ProfileCommand));

    public static readonly StyledProperty<bool> IsBackendInactiveProperty =
        AvaloniaProperty.Register<SidebarComponent, bool>(nameof(IsBackendInactive));

    public SidebarComponent()
    {
        Width = 76;
        Padding = new Thickness(8, 14);
        BorderThickness = new Thickness(0, 0, 1, 0);
        Bind(BackgroundProperty, new DynamicResourceExtension("FrameBackgroundColor"));
        Bind(BorderBrushProperty, new DynamicResourceExtension("FrameBackgroundBorderColor"));

        var profiles = new ListBox
        {
            Background = Brushes.Transparent,
            ItemTemplate = new FuncDataTemplate<ProfileReadDto>((profile, _) => BuildProfileItem(profile))
        };
        // Fluent's item padding is too wide for the narrow bar.
        profiles.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(ListBoxItem.PaddingProperty, new Thickness(4)),
                new Setter(ListBoxItem.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(ListBoxItem.HorizontalContentAlignmentProperty, HorizontalAlignment.Center)
            }
        });
        ScrollViewer.SetHorizontalScrollBarVisibility(profiles, Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled);
        profiles.Bind(ItemsControl.ItemsSourceProperty, new Binding("ListViewModel.Profiles") { Source = this });
        profiles.Bind(ListBox.SelectedItemProperty,
            new Binding("ListViewModel.SelectedProfile") { Source = this, Mode = BindingMode.TwoWay });
        Grid.SetRow(profiles, 2);

        var offlineMark = new Ellipse
        {
            Width = 10,
            Height = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6)
        };
        offlineMark.Bind(Shape.FillProperty, new DynamicResourceExtension("DangerColor"));
        offlineMark.Bind(IsVisibleProperty, this.GetObservable(IsBackendInactiveProperty));
        ToolTip.SetTip(offlineMark, "Сервер недоступен");

        var bottom = new StackPanel
        {
            Spacing = 6,
            Children =
            {
                offlineMark,
                CreateButton("/Assets/Images/profile.svg", "Профиль", ProfileCommandProperty),
                CreateButton("/Assets/Images/back.svg", "Выйти", LogoutCommandProperty)
            }
        };
        Grid.SetRow(bottom, 4);

        Child = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,10,*,10,Auto"),
            Children = { CreateButton("/Assets/Images/app.svg", "Главная", HomeCommandProperty), profiles, bottom }
        };
    }

    /// <summary>
    /// Список профилей и выбранный профиль.
    /// </summary>
    public ListViewModel? ListViewModel
    {
        get => GetValue(ListViewModelProperty);
        set => SetValue(ListViewModelProperty, value);
    }

    public ICommand? LogoutCommand
    {
        get => GetValue(LogoutCommandProperty);
        set => SetValue(LogoutCommandProperty, value);
    }

    public ICommand? HomeCommand
    {
        get => GetValue(HomeCommandProperty);
        set => SetValue(HomeCommandProperty, value);
    }

    public ICommand? ProfileCommand
    {
        get => GetValue(ProfileCommandProperty);
        set => SetValue(ProfileCommandProperty, value);
    }

    /// <summary>
    /// Сервер лаунчера недоступен.
    /// </summary>
    public bool IsBackendInactive
    {
        get => GetValue(IsBackendInactiveProperty);
        set => SetValue(IsBackendInactiveProperty, value);
    }

    private Button CreateButton(string iconPath, string text, StyledProperty<ICommand?> command)
    {
        var label = new TextBlock { Text = text, FontSize = 10, HorizontalAlignment = HorizontalAlignment.Center };
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("ContentColor"));

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(4, 8),
            Content = new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    new Svg(IconBaseUri) { Path = iconPath, Width = 20, Height = 20 },
                    label
                }
            }
        };
        button.Classes.Add("Link");
        ToolTip.SetTip(button, text);
        button.Bind(Button.CommandProperty, this.GetObservable(command));
        return button;
    }

    private static Control BuildProfileItem(ProfileReadDto? profile)
    {
        var name = profile?.Name ?? string.Empty;

        // The first letter shows through while the profile has no icon.
        var initial = new TextBlock
        {
            Text = name.Length > 0 ? name[..1].ToUpperInvariant() : string.Empty,
            FontSize = 18,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        initial.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("HeadlineColor"));

        var icon = new Image { Stretch = Stretch.UniformToFill };
        icon.Bind(Image.SourceProperty, new Binding(nameof(ProfileReadDto.IconBase64)) { Converter = new Base64ToBitmapConverter() });

        var frame = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = new Grid { Children = { initial, icon } }
        };
        frame.Bind(Border.BackgroundProperty, new DynamicResourceExtension("FormBackgroundColor"));
        ToolTip.SetTip(frame, name);
        return frame;
    }
}
