using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;
using Xunit;

namespace Gml.Launcher.Tests;

public class CabinetTests
{
    private static async Task<CabinetPageViewModel> Open(Sandbox sandbox)
    {
        var user = (await sandbox.Manager.Auth("Steve", "steve-pass")).User!;
        var cabinet = new CabinetPageViewModel(sandbox.Screen, user, sandbox.Manager, sandbox.Storage);
        await Sandbox.Until(() => !cabinet.IsBusy);
        return cabinet;
    }

    // The page's commands are plain ICommands; underneath they are ReactiveCommands.
    private static async Task Run(ICommand command) => await ((ReactiveCommand<Unit, Unit>)command).Execute();

    private static async Task SignIn(CabinetPageViewModel cabinet, string login, string password)
    {
        cabinet.SiteLogin = login;
        cabinet.SitePassword = password;
        await Run(cabinet.SignInCommand);
    }

    [AvaloniaFact]
    public async Task SignInWithTheSecondFactorShowsTheAccountCard()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var cabinet = await Open(sandbox);
        Assert.True(cabinet.IsLoginVisible);
        Assert.False(cabinet.HasError);

        await SignIn(cabinet, "Steve", "wrong");
        Assert.True(cabinet.HasError);
        Assert.False(cabinet.IsCodeVisible);

        await SignIn(cabinet, "steve@example.org", "site-pass");
        Assert.True(cabinet.IsCodeVisible);
        cabinet.SitePassword = "site-pass";
        cabinet.SiteCode = "111111";
        await Run(cabinet.SignInCommand);
        Assert.True(cabinet.HasError);
        Assert.False(cabinet.HasAccount);

        cabinet.SitePassword = "site-pass";
        cabinet.SiteCode = "654321";
        await Run(cabinet.SignInCommand);
        Assert.True(cabinet.IsAccountVisible);
        Assert.Equal("1\u00a0500", cabinet.Balance);
        Assert.Equal("нуткойнов", cabinet.BalanceCaption);
        Assert.Equal(Color.Parse("#E5A50A"), ((ISolidColorBrush)cabinet.RoleBrush).Color);
        Assert.Equal("st•••@example.org", cabinet.Email);
        Assert.Equal("Активен", cabinet.AccountStatus);
        Assert.Equal("ID 1", cabinet.SiteId);
        Assert.EndsWith("на проекте", cabinet.MemberDays);

        // Back later: the stored token brings the card without signing in again.
        var again = await Open(sandbox);
        Assert.True(again.HasAccount);
        await Run(again.RefreshCommand);
        Assert.True(again.HasAccount);

        await Run(again.SignOutCommand);
        Assert.True(again.IsLoginVisible);
        Assert.Null(await SiteAccountService.GetTokenAsync(sandbox.Storage, "Steve"));
    }

    [AvaloniaFact]
    public async Task BannedAccountShowsItsStatusAndFractionalBalance()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var cabinet = await Open(sandbox);

        await SignIn(cabinet, "Alex", "alex-site");

        Assert.Equal("Заблокирован", cabinet.AccountStatus);
        Assert.Equal("42,37", cabinet.Balance);
        Assert.Equal("нуткойна", cabinet.BalanceCaption);
        Assert.Equal("Почта не подтверждена", cabinet.EmailStatus);
    }

    [AvaloniaFact]
    public async Task RefusedTokenShowsTheFormWithoutAnError()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var cabinet = await Open(sandbox);
        await SignIn(cabinet, "Alex", "alex-site");
        await sandbox.StartServerAsync();

        var again = await Open(sandbox);

        Assert.True(again.IsLoginVisible);
        Assert.False(again.HasError);
        Assert.Null(await SiteAccountService.GetTokenAsync(sandbox.Storage, "Steve"));
    }
}
