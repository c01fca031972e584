/*
 * Exercises the login page view model against the sandbox: password sign-in, an unreachable
 * server, the second-factor step, saved accounts with quick sign-in and removal, and a quick
 * sign-in refused after a server restart. Success is read from the router's current view model and
 * the "UserInfo" entry in storage. Failures are read from the page's Errors and from a navigation
 * stack that stays empty.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Gml.Client.Models;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;
using Xunit;

namespace Gml.Launcher.Tests;

public class LoginTests
{
    /// <summary>
    /// Each call builds a new page, so state left by one sign-in does not carry into the next; all
    /// pages share the sandbox's screen, manager and storage.
    /// </summary>
    private static LoginPageViewModel Page(Sandbox sandbox) => new(sandbox.Screen, sandbox.Manager, sandbox.Storage);

    private static async Task SignIn(LoginPageViewModel page, string login, string password)
    {
        page.Login = login;
        page.Password = password;
        await page.LogInCommand.Execute();
    }

    [AvaloniaFact]
    public async Task WrongPasswordShowsTheErrorAndTheRightOneOpensTheOverview()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var page = Page(sandbox);

        await SignIn(page, "Steve", "wrong");
        Assert.Equal("Неверный логин или пароль", page.Errors.First());
        // Nothing was pushed on the router, so the failed attempt did not leave the login page.
        Assert.Empty(sandbox.Router.NavigationStack);

        await SignIn(page, "Steve", "steve-pass");
        Assert.IsType<OverviewPageViewModel>(sandbox.Router.GetCurrentViewModel());
        Assert.Equal("Steve", (await sandbox.Storage.GetAsync<AuthLauncherUser>("UserInfo"))?.Name);
        Assert.True(page.IsLoginButtonVisible);
    }

    [AvaloniaFact]
    public async Task UnreachableServerHasItsOwnMessage()
    {
        // This sandbox is never started, so its manager still points at the initial address where
        // no server listens.
        await using var sandbox = new Sandbox();
        var page = Page(sandbox);

        await SignIn(page, "Steve", "steve-pass");

        Assert.Contains("Сервер недоступен", page.Errors.First());
    }

    [AvaloniaFact]
    public async Task SecondFactorAsksForTheCodeAndRefusesAWrongOne()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var page = Page(sandbox);

        await SignIn(page, "Alex", "alex-pass");
        // Alex is the account that needs a code, so the password alone only opens the code step.
        Assert.True(page.IsTwoFactorEnabled);

        page.TwoFactorCode = "000000";
        await page.ConfirmTwoFactorCommand.Execute();
        Assert.True(page.IsTwoFactorEnabled);
        Assert.Equal("Неверный код", page.Errors.First());

        page.TwoFactorCode = "123456";
        await page.ConfirmTwoFactorCommand.Execute();
        Assert.False(page.IsTwoFactorEnabled);
        Assert.IsType<OverviewPageViewModel>(sandbox.Router.GetCurrentViewModel());
    }

    [AvaloniaFact]
    public async Task SavedAccountsAreListedAndTakenForAQuickSignIn()
    {
        await using var sandbox = await Sandbox.StartAsync();
        await SignIn(Page(sandbox), "Steve", "steve-pass");
        await SignIn(Page(sandbox), "Builder", "builder-pass");

        var page = Page(sandbox);
        await page.LoadAccountsAsync();
        // Builder signed in last, so it is listed first and marked current; Steve, from the
        // earlier sign-in, stays in the list.
        Assert.Equal(["Builder", "Steve"], page.SavedAccounts.Select(a => a.Name));
        Assert.True(page.SavedAccounts[0].IsCurrent);
        Assert.True(page.ShowNewAccountLabel);

        // Index 1 is Steve here, so the quick sign-in makes him the current account again.
        await page.LoginWithAccountCommand.Execute(page.SavedAccounts[1].User);
        Assert.Equal("Steve", (await sandbox.Storage.GetAsync<AuthLauncherUser>("UserInfo"))?.Name);
        Assert.IsType<OverviewPageViewModel>(sandbox.Router.GetCurrentViewModel());

        // Removing the current account also stops it from being restored at the next start.
        page = Page(sandbox);
        await page.LoadAccountsAsync();
        // After the previous step Steve is current, which is why removing him also clears
        // UserInfo.
        await page.RemoveAccountCommand.Execute(page.SavedAccounts.Single(a => a.IsCurrent).User);
        Assert.Equal(["Builder"], page.SavedAccounts.Select(a => a.Name));
        Assert.Null(await sandbox.Storage.GetAsync<AuthLauncherUser>("UserInfo"));
    }

    [AvaloniaFact]
    public async Task RefusedQuickSignInMarksTheAccountExpiredAndWaitsForThePassword()
    {
        await using var sandbox = await Sandbox.StartAsync();
        await SignIn(Page(sandbox), "Steve", "steve-pass");
        // Restarting on the same port makes the server forget the tokens held by Steve's saved
        // account.
        await sandbox.StartServerAsync();
        // The stack is cleared so the final assertion sees only navigation made by the quick
        // sign-in.
        sandbox.Router.NavigationStack.Clear();

        var page = Page(sandbox);
        await page.LoadAccountsAsync();
        await page.LoginWithAccountCommand.Execute(page.SavedAccounts[0].User);

        Assert.True(page.SavedAccounts[0].IsExpired);
        Assert.Equal("Войти заново", page.SavedAccounts[0].ActionText);
        // The login field is filled from the refused account, so only the password has to be
        // typed.
        Assert.Equal("Steve", page.Login);
        Assert.Empty(sandbox.Router.NavigationStack);
    }
}
