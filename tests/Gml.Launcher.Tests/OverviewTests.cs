/*
 * Tests the overview page: what it loads, how the picked profile decides whether mods are offered,
 * the mods button following backend state, going to the cabinet and back, and logout. SignedIn is
 * the shared setup used by the other test classes. It authenticates directly through the client
 * manager and stores the user as the current account. It then pushes a new overview onto the
 * router and waits for loading before picking a profile.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Gml.Client.Models;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Components;
using Gml.Launcher.Views.Pages;
using ReactiveUI;
using Xunit;
using LauncherResources = Gml.Launcher.Assets.Resources.Resources;

namespace Gml.Launcher.Tests;

public class OverviewTests
{
    internal static async Task<OverviewPageViewModel> SignedIn(Sandbox sandbox, string profile = "Modded")
    {
        var user = (await sandbox.Manager.Auth("Steve", "steve-pass")).User!;
        await LauncherAccountsStorage.SaveAuthenticatedUserAsync(sandbox.Storage, user);
        var overview = new OverviewPageViewModel(sandbox.Screen, user, sandbox.Manager, sandbox.Storage, sandbox.Checker);
        // With the overview on the stack, pages it opens can navigate back to this same instance.
        sandbox.Router.NavigationStack.Add(overview);
        // Profiles and news load on their own after construction, so picking a profile before the
        // list fills would fail.
        await Sandbox.Until(() => overview.ListViewModel.Profiles.Count > 0 && overview.NewsItems.Count > 0);
        // Single throws unless exactly one loaded profile has the given name.
        overview.ListViewModel.SelectedProfile = overview.ListViewModel.Profiles.Single(p => p.Name == profile);
        return overview;
    }

    [AvaloniaFact]
    public async Task ProfilesAndNewsLoadAndThePickedProfileDecidesTheMods()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await SignedIn(sandbox);

        Assert.Equal(["Открытие сезона", "Сборка с модами обновлена"], overview.NewsItems.Select(n => n.Title));
        // Modded carries mods and Survival does not; the switch below checks the other side.
        Assert.True(overview.HasMods);
        Assert.Equal("Modded", overview.WindowTitle);
        Assert.True(overview.IsBackgroundVisible);

        overview.ListViewModel.SelectedProfile = overview.ListViewModel.Profiles.Single(p => p.Name == "Survival");
        Assert.False(overview.HasMods);

        // Home keeps the picked profile across the reload.
        await overview.HomeCommand.Execute();
        Assert.Equal("Survival", overview.ListViewModel.SelectedProfile?.Name);
    }

    [AvaloniaFact]
    public async Task ModsButtonIsEnabledOnlyWhileTheServerAnswers()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await SignedIn(sandbox);
        var window = new Window { Content = new OverviewPageView { DataContext = overview } };
        window.Show();
        // The button is found by its localized resource text, so the lookup follows whatever
        // language the resources resolve to.
        var modsButton = window.GetVisualDescendants().OfType<GmlButton>().Single(b => b.Text == LauncherResources.ModsList);
        Assert.True(modsButton.IsEnabled);

        await sandbox.StopServerAsync();
        // Home checks the backend again; with the server stopped, the page marks it inactive and
        // the button becomes disabled.
        await overview.HomeCommand.Execute();

        Assert.True(overview.IsBackendInactive);
        Assert.False(modsButton.IsEnabled);
    }

    [AvaloniaFact]
    public async Task CabinetOpensAndBackReturns()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await SignedIn(sandbox);

        await overview.ProfileCommand.Execute();
        var cabinet = Assert.IsType<CabinetPageViewModel>(sandbox.Router.GetCurrentViewModel());
        Assert.Equal("Steve", cabinet.UserName);

        await cabinet.GoBackCommand.Execute();
        Assert.Same(overview, sandbox.Router.GetCurrentViewModel());
    }

    [AvaloniaFact]
    public async Task LogoutClearsTheCurrentAccountButKeepsTheSavedOnes()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await SignedIn(sandbox);

        await overview.LogoutCommand.Execute();

        var login = Assert.IsType<LoginPageViewModel>(sandbox.Router.GetCurrentViewModel());
        Assert.Null(await sandbox.Storage.GetAsync<AuthLauncherUser>("UserInfo"));
        await login.LoadAccountsAsync();
        // Logout removes only the current-user entry, so the saved list still holds Steve.
        Assert.Equal("Steve", Assert.Single(login.SavedAccounts).Name);
    }
}
