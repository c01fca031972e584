/*
 * Builds the whole overview page in code instead of loading markup. The constructor calls
 * InitializeComponent, which hands the view to BuildLayout. BuildLayout assembles a two-column
 * root grid of background layers, a sidebar, a content area and a reinstall dialog layered above
 * them. Each Create helper returns one detached section, which the caller places with Grid
 * attached properties and adds to a parent. Values, visibility flags and commands come from
 * bindings on the inherited DataContext, and colors come from theme resources that are tracked
 * dynamically. News cards are built one per item and open that item's link when clicked.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Components;
using LauncherResources = Gml.Launcher.Assets.Resources.Resources;
using ProgressBar = Gml.Launcher.Views.Components.ProgressBar;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Gml.Launcher.Infrastructure;
using Gml.Web.Api.Domains.News;
using TheArtOfDev.HtmlRenderer.Avalonia;
using NewsView = Gml.Web.Api.Dto.Web.NewsView;

namespace Gml.Launcher.Views.Pages;

public partial class OverviewPageView : ReactiveUserControl<OverviewPageViewModel>
{
    /// <summary>
    /// The constructor does no work of its own beyond building the control tree, so every binding
    /// stays unresolved until a DataContext arrives.
    /// </summary>
    public OverviewPageView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Only the code-analysis tooling reads the attribute, and it does not change behaviour. The
    /// method exists so the constructor keeps the usual InitializeComponent shape.
    /// </summary>
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    private void InitializeComponent() {
      // The view is built in code: there is no .axaml to load.
      BuildLayout(this);
    }

    private IDataTemplate CreateNewsItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) => BuildNewsCard());
    }

    /// <summary>
    /// Builds one news card. The card has no data of its own: its Title, Content and Date bindings
    /// resolve against whatever DataContext the card inherits from the items control. A new
    /// instance is created per call, so cards never share controls.
    /// </summary>
    private static Control BuildNewsCard()
    {
        // The bottom margin of 10 spaces cards stacked in the list, and the hand cursor signals
        // that the whole card is clickable.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 10),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // The NewsCard class is the hook that the hover style registered in BuildLayout selects
        // on.
        card.Classes.Add("NewsCard");
        // GetResourceObservable keeps the brush tied to the resource key, so a theme switch
        // repaints an existing card without rebuilding it.
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("FormBackgroundColor"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("FormBorderColor"));
        // Handling both Direct and Bubble routing means a press on the title, body or date still
        // reaches this handler through the card.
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
        // The title binds to the item's Title property, and wrapping lets long titles grow the
        // card downward instead of being clipped.
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("PrimaryColor"));
        content.Children.Add(title);

        // The HTML panel renders the item's Content as markup rather than plain text.
        var body = new HtmlPanel();
        // The content passes through NewsContentColorConverter before the panel renders it.
        body.Bind(HtmlControl.TextProperty, new Binding("Content")
        {
            Converter = new NewsContentColorConverter()
        });
        content.Children.Add(body);

        var date = new TextBlock
        {
            FontSize = 12
        };
        // StringFormat shows two-digit day and month, a four-digit year and 24-hour time,
        // separated by dots and a colon.
        date.Bind(TextBlock.TextProperty, new Binding("Date")
        {
            StringFormat = "{0:dd.MM.yyyy HH:mm}"
        });
        date.Bind(TextBlock.ForegroundProperty, date.GetResourceObservable("PrimaryColor"));
        content.Children.Add(date);

        return card;
    }

    /// <summary>
    /// The handler is static and takes the item from the sender's DataContext. It acts only when
    /// that context is a LauncherNewsItem, so a press while the card has any other context does
    /// nothing.
    /// </summary>
    private static void OnNewsPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if ((sender as Control)?.DataContext is LauncherNewsItem item)
            LinkOpener.Open(item.Url);
    }

    /// <summary>
    /// Serves as the base URI for every Svg control built by CreateIcon. The relative asset paths
    /// passed there are resolved against this avares location.
    /// </summary>
    private static readonly Uri LayoutBaseUri = new("avares://Lorlevo Launcher/Views/Pages/OverviewPageView.axaml");

    /// <summary>
    /// Child order in rootGrid is the drawing order, so the layers run from back to front. The
    /// background image comes first, then the overlay, then the sidebar, then the content, and the
    /// reinstall dialog is last so it covers everything else.
    /// </summary>
    private static void BuildLayout(OverviewPageView view)
    {
        view.Background = Brushes.Transparent;

        // The style targets Border controls that carry the NewsCard class while the pointer is
        // over them. It is registered on the view, so it reaches every card built inside it.
        var newsCardHoverStyle = new Style(selector => selector.OfType<Border>().Class("NewsCard").Class(":pointerover"));
        newsCardHoverStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PrimaryColor")));
        newsCardHoverStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(2)));
        newsCardHoverStyle.Setters.Add(new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 10 0 #8839D353")));
        view.Styles.Add(newsCardHoverStyle);

        // Column 0 is sized by the sidebar's own width, and column 1 takes all remaining space.
        var rootGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        view.Content = rootGrid;

        var background = new BackgroundComponent();
        Grid.SetColumn(background, 0);
        Grid.SetColumnSpan(background, 2);
        // The background image spans both columns and can be hidden through IsBackgroundVisible.
        // Its source follows the selected profile, so changing profile swaps the image.
        background.Bind(Visual.IsVisibleProperty, new Binding("IsBackgroundVisible"));
        background.IsDimmed = true;
        background.Bind(AsyncStreamToImageLoader.SourceProperty, new Binding("ListViewModel.SelectedProfile.Background"));
        rootGrid.Children.Add(background);

        // The overlay spans the same area as the background and is drawn over it. Its fill comes
        // from the BackgroundOverlay resource, applied at 0.9 opacity.
        var backgroundOverlay = new Rectangle { Opacity = 0.9 };
        Grid.SetColumn(backgroundOverlay, 0);
        Grid.SetColumnSpan(backgroundOverlay, 2);
        backgroundOverlay.Bind(Shape.FillProperty, new DynamicResourceExtension("BackgroundOverlay"));
        rootGrid.Children.Add(backgroundOverlay);

        var sidebar = new SidebarComponent();
        Grid.SetColumn(sidebar, 0);
        // The sidebar gets the profile list view model and the page's commands by binding, so it
        // shares state with this page instead of holding its own copy.
        sidebar.Bind(SidebarComponent.ListViewModelProperty, new Binding("ListViewModel"));
        sidebar.Bind(SidebarComponent.LogoutCommandProperty, new Binding("LogoutCommand"));
        sidebar.Bind(SidebarComponent.HomeCommandProperty, new Binding("HomeCommand"));
        sidebar.Bind(SidebarComponent.IsBackendInactiveProperty, new Binding("IsBackendInactive"));
        sidebar.Bind(SidebarComponent.ProfileCommandProperty, new Binding("ProfileCommand"));
        rootGrid.Children.Add(sidebar);

        // The right padding of 88 is much wider than the other sides, which keeps the content
        // clear of the window's right edge.
        var contentBorder = new Border { Padding = new Thickness(16, 16, 88, 14) };
        Grid.SetColumn(contentBorder, 1);
        rootGrid.Children.Add(contentBorder);

        // The rows hold the header (0), a 10 px gap, the stretching body (2), another gap and the
        // footer (4). Each section sets its own row before it is added here.
        var contentGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,10,*,10,Auto") };
        contentBorder.Child = contentGrid;

        contentGrid.Children.Add(CreateHeader());
        // The progress bar also sets row 0, the same row as the header. Because it is added later,
        // it draws over the header while it is visible.
        contentGrid.Children.Add(CreateProgressBar());
        contentGrid.Children.Add(CreateBody());
        contentGrid.Children.Add(CreateFooter());

        rootGrid.Children.Add(CreateReinstallDialog());

        // A fresh name scope is attached to the view and completed after all children exist. This
        // code registers no names in it.
        var nameScope = new NameScope();
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Header, body and footer all use the column pattern 1.04*,16,0.96*, so their left and right
    /// halves line up vertically. For example, 1016 px of width minus the 16 px gap leaves 1000 px,
    /// split 520 px on the left and 480 px on the right.
    /// </summary>
    private static Grid CreateHeader()
    {
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("1.04*,16,0.96*") };
        Grid.SetRow(headerGrid, 0);

        var titlePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 4 };
        Grid.SetColumn(titlePanel, 0);
        titlePanel.Children.Add(CreateText("Главная", "ContentColor", 12, FontWeight.SemiBold));
        titlePanel.Children.Add(CreateText("Lorlevo Project", "HeadlineColor", 22, FontWeight.ExtraBold));
        headerGrid.Children.Add(titlePanel);

        // The online counter is a fixed 170 px card pushed to the right edge of the right column.
        var onlineCard = CreateCard("CardGradient", "FrameBackgroundBorderColor", new Thickness(12, 10));
        Grid.SetColumn(onlineCard, 2);
        onlineCard.Width = 170;
        onlineCard.HorizontalAlignment = HorizontalAlignment.Right;
        headerGrid.Children.Add(onlineCard);

        var onlineGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,10,*") };
        onlineCard.Child = onlineGrid;

        var usersIconBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(8),
            Child = CreateIcon("/Assets/Images/users.svg", 18)
        };
        usersIconBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryColor"));
        onlineGrid.Children.Add(usersIconBorder);

        var onlinePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        Grid.SetColumn(onlinePanel, 2);
        onlinePanel.Children.Add(CreateText(LauncherResources.OnServers, "ContentColor", 14, FontWeight.Medium));

        var onlineText = new TextBlock();
        // The count run takes the selected profile's Servers collection and
        // SumServersOnlineConverter turns it into one number. The number is followed by a space
        // and the short players label in a smaller, differently colored run.
        var onlineCountRun = new Run { FontSize = 20, FontWeight = FontWeight.Bold };
        onlineCountRun.Bind(Run.TextProperty, new Binding("ListViewModel.SelectedProfile.Servers")
        {
            Converter = new SumServersOnlineConverter()
        });
        onlineCountRun.Bind(TextElement.ForegroundProperty, new DynamicResourceExtension("HeadlineColor"));
        // Inlines is declared nullable, and the null-forgiving operator asserts that a new
        // TextBlock already has a collection to add to.
        onlineText.Inlines!.Add(onlineCountRun);
        onlineText.Inlines.Add(" ");
        var playersRun = new Run { Text = LauncherResources.PlayersShort, FontSize = 14, FontWeight = FontWeight.Medium };
        playersRun.Bind(TextElement.ForegroundProperty, new DynamicResourceExtension("ContentColor"));
        onlineText.Inlines.Add(playersRun);
        onlinePanel.Children.Add(onlineText);

        onlineGrid.Children.Add(onlinePanel);

        return headerGrid;
    }

    /// <summary>
    /// Every value on the progress bar is bound: it shows only while IsProcessing is true and
    /// displays the view model's headline, description, percentage and speed.
    /// </summary>
    private static ProgressBar CreateProgressBar()
    {
        var progressBar = new ProgressBar();
        Grid.SetRow(progressBar, 0);
        progressBar.Bind(Visual.IsVisibleProperty, new Binding("IsProcessing"));
        progressBar.Bind(ProgressBar.HeadlineProperty, new Binding("Headline"));
        progressBar.Bind(ProgressBar.DescriptionProperty, new Binding("Description"));
        progressBar.Bind(ProgressBar.PercentageProperty, new Binding("LoadingPercentage"));
        progressBar.Bind(ProgressBar.SpeedProperty, new Binding("Speed"));
        return progressBar;
    }

    /// <summary>
    /// The left column stacks the client card (row 0, stretching) above the versions row (row 2).
    /// The news card fills the right column.
    /// </summary>
    private static Grid CreateBody()
    {
        var bodyGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("1.04*,16,0.96*") };
        Grid.SetRow(bodyGrid, 2);

        var clientColumn = new Grid { RowDefinitions = new RowDefinitions("*,10,Auto") };
        Grid.SetColumn(clientColumn, 0);
        clientColumn.Children.Add(CreateClientCard());
        clientColumn.Children.Add(CreateVersionsRow());
        bodyGrid.Children.Add(clientColumn);

        bodyGrid.Children.Add(CreateNewsCardList());

        return bodyGrid;
    }

    /// <summary>
    /// The client card's grid rows hold a caption (0), the profile picture and text (2), and the
    /// action buttons (4), separated by 12 px gaps. Every profile value is read through
    /// ListViewModel.SelectedProfile, so the card updates when the selection changes.
    /// </summary>
    private static Border CreateClientCard()
    {
        var clientCard = CreateCard("CardGradient", "FrameBackgroundBorderColor", new Thickness(18));

        var clientGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,12,*,12,Auto") };
        clientCard.Child = clientGrid;

        var captionPanel = new StackPanel { Spacing = 4 };
        captionPanel.Children.Add(CreateText("Выбранный клиент", "ContentColor", 12, FontWeight.SemiBold));
        captionPanel.Children.Add(CreateText("Готово к запуску", "HeadlineColor", 18, FontWeight.ExtraBold));
        clientGrid.Children.Add(captionPanel);

        var profileGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,18,*") };
        Grid.SetRow(profileGrid, 2);

        var profileIcon = new Image { Stretch = Stretch.UniformToFill };
        // The profile icon arrives as a Base64 string and Base64ToBitmapConverter turns it into an
        // image source. UniformToFill together with the clipped 120 px border with rounded corners
        // crops the image to a rounded square.
        profileIcon.Bind(Image.SourceProperty, new Binding("ListViewModel.SelectedProfile.IconBase64")
        {
            Converter = new Base64ToBitmapConverter()
        });
        var profileIconBorder = new Border
        {
            Width = 120,
            Height = 120,
            CornerRadius = new CornerRadius(20),
            ClipToBounds = true,
            VerticalAlignment = VerticalAlignment.Top,
            Child = profileIcon
        };
        profileGrid.Children.Add(profileIconBorder);

        var profileInfoPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 8 };
        Grid.SetColumn(profileInfoPanel, 2);

        // The name is capped at 280 px wide and wraps, so a long profile name grows downward
        // instead of pushing the icon aside.
        var profileName = CreateBoundText(new Binding("ListViewModel.SelectedProfile.Name"), "HeadlineColor", 27, FontWeight.ExtraBlack);
        profileName.MaxWidth = 280;
        profileName.TextWrapping = TextWrapping.Wrap;
        profileInfoPanel.Children.Add(profileName);

        var profileDescription = CreateBoundText(new Binding("ListViewModel.SelectedProfile.Description"), "ContentColor", 12, FontWeight.Normal);
        // Because MaxHeight is 126 and LineHeight is 18, the description shows at most 7 lines
        // (126 / 18), and anything longer is cut off.
        profileDescription.LineHeight = 18;
        profileDescription.MaxWidth = 285;
        profileDescription.MaxHeight = 126;
        profileDescription.TextWrapping = TextWrapping.Wrap;
        profileInfoPanel.Children.Add(profileDescription);

        profileGrid.Children.Add(profileInfoPanel);
        clientGrid.Children.Add(profileGrid);

        // The first column is fixed at 158 px for the stacked buttons. The delete button sits in
        // the stretching third column, aligned to the bottom right and away from the others.
        var actionsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("158,14,*") };
        Grid.SetRow(actionsGrid, 4);

        var actionsPanel = new StackPanel { Spacing = 8 };

        // Each action button binds its command by name on the view model, and the name becomes the
        // button's visible style class.
        var playButton = CreateActionButton("Primary", "StartGameCommand", "/Assets/Images/login.svg", 18, LauncherResources.Play);
        playButton.FontWeight = FontWeight.Bold;
        actionsPanel.Children.Add(playButton);

        actionsPanel.Children.Add(CreateActionButton("Additional", "GoToSettingsCommand", "/Assets/Images/settings.svg", 17, LauncherResources.Settings));

        var modsButton = CreateActionButton("Additional", "GoToModsCommand", "/Assets/Images/document.svg", 16, LauncherResources.ModsList);
        modsButton.Bind(Visual.IsVisibleProperty, new Binding("HasMods"));
        // The mods button is shown only when the profile has mods, and it is enabled only while the
        // backend is reachable, since the mods list comes from it.
        modsButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsBackendInactive"));
        actionsPanel.Children.Add(modsButton);

        // This button only opens the reinstall dialog through ShowReinstallDialogCommand, and the
        // reinstall itself runs from the dialog's confirm button.
        actionsPanel.Children.Add(CreateActionButton("Additional", "ShowReinstallDialogCommand", "/Assets/Images/download.svg", 15, LauncherResources.Reinstall));

        actionsGrid.Children.Add(actionsPanel);

        var deleteButton = CreateActionButton("Danger", "DeleteCommand", "/Assets/Images/trash.svg", 15, LauncherResources.Delete);
        Grid.SetColumn(deleteButton, 2);
        deleteButton.Width = 132;
        deleteButton.HorizontalAlignment = HorizontalAlignment.Right;
        deleteButton.VerticalAlignment = VerticalAlignment.Bottom;
        actionsGrid.Children.Add(deleteButton);

        clientGrid.Children.Add(actionsGrid);

        return clientCard;
    }

    /// <summary>
    /// The versions row splits into two equal halves with an 8 px gap. The first half shows the
    /// game version and the second shows LaunchVersion after LaunchVersionDisplayConverter formats
    /// it.
    /// </summary>
    private static Grid CreateVersionsRow()
    {
        var versionsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,*") };
        Grid.SetRow(versionsGrid, 2);

        versionsGrid.Children.Add(CreateVersionBox("Версия игры:", new Binding("ListViewModel.SelectedProfile.GameVersion")));

        var loaderVersionBox = CreateVersionBox("Neoforge:", new Binding("ListViewModel.SelectedProfile.LaunchVersion")
        {
            Converter = new LaunchVersionDisplayConverter()
        });
        Grid.SetColumn(loaderVersionBox, 2);
        versionsGrid.Children.Add(loaderVersionBox);

        return versionsGrid;
    }

    /// <summary>
    /// The news card holds a caption and, below it, a vertical scroll area. Horizontal scrolling is
    /// disabled, so long news content wraps to the card's width instead of widening it.
    /// </summary>
    private static Border CreateNewsCardList()
    {
        var newsCard = CreateCard("CardGradient", "FrameBackgroundBorderColor", new Thickness(16));
        Grid.SetColumn(newsCard, 2);

        var newsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,10,*") };
        newsCard.Child = newsGrid;

        var newsCaptionPanel = new StackPanel { Spacing = 4 };
        newsCaptionPanel.Children.Add(CreateText("Новости", "HeadlineColor", 20, FontWeight.ExtraBold));
        var newsSubtitle = CreateText("Обновления проекта и важные заметки по лаунчеру.", "ContentColor", 12, FontWeight.Normal);
        newsSubtitle.LineHeight = 18;
        newsSubtitle.TextWrapping = TextWrapping.Wrap;
        newsCaptionPanel.Children.Add(newsSubtitle);
        newsGrid.Children.Add(newsCaptionPanel);

        var newsScrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetRow(newsScrollViewer, 2);

        var newsList = new ItemsControl();
        newsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("NewsItems"));
        // Each LauncherNewsItem gets a freshly built card from BuildNewsCard. The template
        // ignores both lambda arguments, so the card relies on its inherited DataContext for its
        // values.
        newsList.DataTemplates.Add(new FuncDataTemplate<LauncherNewsItem>((_, _) => BuildNewsCard()));
        newsScrollViewer.Content = newsList;

        newsGrid.Children.Add(newsScrollViewer);

        return newsCard;
    }

    /// <summary>
    /// The footer's left half shows the bound launcher version in a small card sized to its text,
    /// and the right half holds the row of link buttons.
    /// </summary>
    private static Grid CreateFooter()
    {
        var footerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("1.04*,16,0.96*") };
        Grid.SetRow(footerGrid, 4);

        var launcherVersionBox = CreateCard("FormBackgroundColor", "FormBorderColor", new Thickness(12, 8));
        Grid.SetColumn(launcherVersionBox, 0);
        launcherVersionBox.VerticalAlignment = VerticalAlignment.Center;
        launcherVersionBox.HorizontalAlignment = HorizontalAlignment.Left;
        launcherVersionBox.Child = CreateBoundText(new Binding("LauncherVersion"), "HeadlineColor", 12, FontWeight.SemiBold);
        footerGrid.Children.Add(launcherVersionBox);

        // Link buttons use columns 0, 2, 4 and 6, and the 4 px columns between them are gaps. The
        // stars add up to 4.0, so with 412 px of width minus 12 px of gaps each narrow button gets
        // 72 px and each wide one 128 px.
        var linksGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("0.72*,4,0.72*,4,1.28*,4,1.28*") };
        Grid.SetColumn(linksGrid, 2);

        // The two icon-only links use spacing 0 because each holds a single child. The wide links
        // pair an icon with a label, spaced 4 and 5 px apart.
        linksGrid.Children.Add(CreateLinkButton(0, new Thickness(4, 0), "https://discord.gg/example",
            CreateLinkContent(0, CreateIcon("/Assets/Images/discord.svg", 30))));

        linksGrid.Children.Add(CreateLinkButton(2, new Thickness(4, 0), "https://t.me/example",
            CreateLinkContent(0, CreateIcon("/Assets/Images/telegram.svg", 24))));

        var supportText = CreateText("Тех.поддержка", "HeadlineColor", 11, FontWeight.Bold);
        // The support label is trimmed with an ellipsis so it cannot overflow its 1.28* column
        // when the footer is narrow.
        supportText.TextTrimming = TextTrimming.CharacterEllipsis;
        linksGrid.Children.Add(CreateLinkButton(4, new Thickness(5, 0), "https://project.example/support/tickets",
            CreateLinkContent(4, CreateIcon("/Assets/Images/support.svg", 17), supportText)));

        linksGrid.Children.Add(CreateLinkButton(6, new Thickness(5, 0), "https://project.example",
            CreateLinkContent(5, CreateIcon("/Assets/Images/app.svg", 18), CreateText("Наш сайт", "HeadlineColor", 11, FontWeight.Bold))));

        footerGrid.Children.Add(linksGrid);

        return footerGrid;
    }

    /// <summary>
    /// The dialog spans both root columns and is visible only while IsReinstallDialogOpen is true.
    /// The full-size rectangle is added first so it lies behind the centred 420 px card.
    /// </summary>
    private static Grid CreateReinstallDialog()
    {
        var dialogGrid = new Grid();
        Grid.SetColumn(dialogGrid, 0);
        Grid.SetColumnSpan(dialogGrid, 2);
        dialogGrid.Bind(Visual.IsVisibleProperty, new Binding("IsReinstallDialogOpen"));

        dialogGrid.Children.Add(new Rectangle { Fill = new ImmutableSolidColorBrush(0xB3000000) });

        var dialogCard = CreateCard("CardGradient", "FrameBackgroundBorderColor", new Thickness(22, 20));
        dialogCard.Width = 420;
        dialogCard.HorizontalAlignment = HorizontalAlignment.Center;
        dialogCard.VerticalAlignment = VerticalAlignment.Center;
        dialogGrid.Children.Add(dialogCard);

        var dialogPanel = new StackPanel { Spacing = 16 };
        dialogCard.Child = dialogPanel;

        var textPanel = new StackPanel { Spacing = 6 };
        textPanel.Children.Add(CreateText("Переустановка", "ContentColor", 12, FontWeight.SemiBold));
        var question = CreateText("Вы действительно хотите переустановить лаунчер?", "HeadlineColor", 18, FontWeight.ExtraBold);
        question.TextWrapping = TextWrapping.Wrap;
        textPanel.Children.Add(question);
        var explanation = CreateText("Файлы клиента будут удалены и загружены заново.", "ContentColor", 12, FontWeight.Normal);
        explanation.LineHeight = 18;
        explanation.TextWrapping = TextWrapping.Wrap;
        textPanel.Children.Add(explanation);
        dialogPanel.Children.Add(textPanel);

        var optionPanel = new StackPanel { Spacing = 4 };
        var removeUserDataCheckBox = new CheckBox
        {
            Content = CreateText("Удалить данные пользователя", "HeadlineColor", 13, FontWeight.SemiBold)
        };
        removeUserDataCheckBox.Classes.Add("FormCheckBox");
        // IsChecked binds two-way by default, so ticking the box writes RemoveUserData back to the
        // view model for the confirm command to read.
        removeUserDataCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("RemoveUserData"));
        optionPanel.Children.Add(removeUserDataCheckBox);

        var optionHint = CreateText("Настройки из папки config, options.txt, список серверов, скриншоты, ресурспаки и шейдеры.", "ContentColor", 11, FontWeight.Normal);
        // The 28 px left margin indents the hint beneath the checkbox label rather than beneath
        // the box itself.
        optionHint.Margin = new Thickness(28, 0, 0, 0);
        optionHint.LineHeight = 16;
        optionHint.TextWrapping = TextWrapping.Wrap;
        optionPanel.Children.Add(optionHint);
        dialogPanel.Children.Add(optionPanel);

        // The cancel and confirm buttons split the width equally with a 10 px gap. Both only
        // invoke view model commands, and the dialog closes only when IsReinstallDialogOpen
        // changes.
        var buttonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,10,*") };

        var cancelButton = CreateActionButton("Additional", "CancelReinstallCommand", "/Assets/Images/back.svg", 15, "Отмена");
        Grid.SetColumn(cancelButton, 0);
        buttonsGrid.Children.Add(cancelButton);

        var confirmButton = CreateActionButton("Primary", "ConfirmReinstallCommand", "/Assets/Images/download.svg", 15, LauncherResources.Reinstall);
        Grid.SetColumn(confirmButton, 2);
        confirmButton.FontWeight = FontWeight.Bold;
        buttonsGrid.Children.Add(confirmButton);

        dialogPanel.Children.Add(buttonsGrid);

        return dialogGrid;
    }

    /// <summary>
    /// Builds a fixed-text label. The foreground is bound through a DynamicResourceExtension, so it
    /// follows later changes to the resource behind foregroundKey.
    /// </summary>
    private static TextBlock CreateText(string text, string foregroundKey, double fontSize, FontWeight fontWeight)
    {
        var textBlock = new TextBlock { Text = text, FontSize = fontSize, FontWeight = fontWeight };
        textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(foregroundKey));
        return textBlock;
    }

    /// <summary>
    /// Like CreateText, but the text comes from the given binding, so any converter or format on
    /// that binding applies to what is shown.
    /// </summary>
    private static TextBlock CreateBoundText(Binding textBinding, string foregroundKey, double fontSize, FontWeight fontWeight)
    {
        var textBlock = new TextBlock { FontSize = fontSize, FontWeight = fontWeight };
        textBlock.Bind(TextBlock.TextProperty, textBinding);
        textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(foregroundKey));
        return textBlock;
    }

    /// <summary>
    /// Every card on the page shares the 1 px border and the 8 px corner radius. Only the colors
    /// and padding vary, and both colors are resolved dynamically from the resource keys.
    /// </summary>
    private static Border CreateCard(string backgroundKey, string borderKey, Thickness padding)
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = padding
        };
        border.Bind(Border.BackgroundProperty, new DynamicResourceExtension(backgroundKey));
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension(borderKey));
        return border;
    }

    /// <summary>
    /// Lays the label and the value side by side. The value is trimmed with an ellipsis so a long
    /// version string cannot push the box wider than its half of the row.
    /// </summary>
    private static Border CreateVersionBox(string label, Binding valueBinding)
    {
        var versionBox = CreateCard("FormBackgroundColor", "FormBorderColor", new Thickness(12, 8));

        var versionPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 6
        };

        var labelText = CreateText(label, "ContentColor", 11, FontWeight.SemiBold);
        labelText.VerticalAlignment = VerticalAlignment.Center;
        versionPanel.Children.Add(labelText);

        var valueText = CreateBoundText(valueBinding, "HeadlineColor", 14, FontWeight.Bold);
        valueText.VerticalAlignment = VerticalAlignment.Center;
        valueText.TextTrimming = TextTrimming.CharacterEllipsis;
        versionPanel.Children.Add(valueText);

        versionBox.Child = versionPanel;
        return versionBox;
    }

    /// <summary>
    /// The command is bound by path, so the button follows whatever command the DataContext exposes
    /// under that name. The relative icon path is stored as a relative Uri.
    /// </summary>
    private static GmlButton CreateActionButton(string styleClass, string commandPath, string iconPath, double iconSize, string text)
    {
        var button = new GmlButton
        {
            Height = 36,
            IconPath = new Uri(iconPath, UriKind.Relative),
            IconSize = iconSize,
            Text = text
        };
        button.Classes.Add("TextIcon");
        button.Classes.Add(styleClass);
        button.Bind(GmlButton.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Every link button shares the one OpenLinkCommand and tells the links apart by
    /// CommandParameter, which carries the url string.
    /// </summary>
    private static Button CreateLinkButton(int column, Thickness padding, string url, Control content)
    {
        var button = new Button
        {
            Height = 42,
            Padding = padding,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            CommandParameter = url,
            Content = content
        };
        button.Classes.Add("Link");
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, new Binding("OpenLinkCommand"));
        return button;
    }

    /// <summary>
    /// Lays out the given controls in order in a centred horizontal row, using the requested
    /// spacing between them.
    /// </summary>
    private static StackPanel CreateLinkContent(double spacing, params Control[] children)
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = spacing
        };
        panel.Children.AddRange(children);
        return panel;
    }

    /// <summary>
    /// Width and Height are both set to size, so every icon is square, and the relative path is
    /// resolved against LayoutBaseUri.
    /// </summary>
    private static Svg CreateIcon(string path, double size)
    {
        return new Svg(LayoutBaseUri) { Path = path, Width = size, Height = size };
    }
}
