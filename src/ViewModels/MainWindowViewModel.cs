/*
 * Serves as the IScreen whose router hosts the pages. The constructor seeds the navigation stack
 * with the login page when no user is given, otherwise with that user's overview page, and passes
 * the services on to it.
 */
using Gml.Client.Interfaces;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.ViewModels;

/// <summary>
/// Главное окно: роутер страниц лаунчера.
/// </summary>
public class MainWindowViewModel : WindowViewModelBase, IScreen
{
    public RoutingState Router { get; } = new();

    /// <param name="user">Аккаунт, восстановленный заставкой; без него открывается вход.</param>
    public MainWindowViewModel(ILauncherUser? user, IGmlClientManager? manager, IStorageService? storageService,
        IBackendChecker? backendChecker)
    {
        IRoutableViewModel page = user is null
            ? new LoginPageViewModel(this, manager, storageService)
            : new OverviewPageViewModel(this, user, manager, storageService, backendChecker);
        // The first page is added straight to the stack rather than navigated to.
        Router.NavigationStack.Add(page);
    }
}
