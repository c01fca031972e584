/*
 * Base for routable pages. It uses the given host screen, or IScreen from Splat when none is
 * passed, and it gives each page a back command on that router and a command that opens links.
 */
using System.Reactive;
using Gml.Launcher.Infrastructure;
using ReactiveUI;
using Splat;

namespace Gml.Launcher.ViewModels.Base;

/// <summary>
/// Основа страниц, которые показывает роутер главного окна.
/// </summary>
public class PageViewModelBase : ViewModelBase, IRoutableViewModel
{
    protected PageViewModelBase(IScreen? screen)
    {
        HostScreen = screen ?? Locator.Current.GetService<IScreen>()!;
        GoBackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute());
        OpenLinkCommand = ReactiveCommand.Create<string>(LinkOpener.Open);
    }

    /// <summary>
    /// The type name is the route segment, so all pages of one type share it.
    /// </summary>
    public string? UrlPathSegment => GetType().Name;

    public IScreen HostScreen { get; }

    public ReactiveCommand<Unit, IRoutableViewModel> GoBackCommand { get; }

    public ReactiveCommand<string, Unit> OpenLinkCommand { get; }
}
