using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.Infrastructure;
using Gml.Launcher.ViewModels.Pages;
using Gml.Web.Api.Domains.News;
using TheArtOfDev.HtmlRenderer.Avalonia;
using NewsView = Gml.Web.Api.Dto.Web.NewsView;

namespace Gml.Launcher.Views.Pages;

public partial class OverviewPageView : ReactiveUserControl<OverviewPageViewModel>
{
    public OverviewPageView()
    {
        InitializeComponent();
    }

    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    private void InitializeComponent() {
      AvaloniaXamlLoader.Load(this);
    }

    private IDataTemplate CreateNewsItemTemplate()
    {
        // The template ignores the item it receives; each card's bindings resolve Title, Content
        // and Date against the DataContext it gets.
        return new FuncDataTemplate<object>((_, _) => BuildNewsCard());
    }

    private Control BuildNewsCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 10),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // This class lets styles target news cards.
        card.Classes.Add("NewsCard");
        // Resource observables keep card colours in step when the theme's resources change at
        // runtime.
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("FormBackgroundColor"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("FormBorderColor"));
        // Bubble lets presses on the title, body or date reach the card, so the whole card acts as
        // one click target.
        card.AddHandler(InputElement.PointerPressedEvent, OnNewsPointerPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);

        var content = new StackPanel
        {
            Spacing = 8
        };
        card.Child = content;

        var title = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.Bold,
            TextWrapping = TextWrapping.Wrap
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("PrimaryColor"));
        content.Children.Add(title);

        var body = new HtmlPanel();
        body.Bind(HtmlControl.TextProperty, new Binding("Content")
        {
            Converter = (IValueConverter)new NewsContentColorConverter().ProvideValue(null!)
        });
        content.Children.Add(body);

        var date = new TextBlock
        {
            FontSize = 12
        };
        // HH is the 24-hour clock, so an afternoon time like 2:07 PM shows as 14:07.
        date.Bind(TextBlock.TextProperty, new Binding("Date")
        {
            StringFormat = "{0:dd.MM.yyyy HH:mm}"
        });
        date.Bind(TextBlock.ForegroundProperty, date.GetResourceObservable("PrimaryColor"));
        content.Children.Add(date);

        return card;
    }
}
