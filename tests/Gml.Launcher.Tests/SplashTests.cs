/*
 * Checks the startup splash screen and the backend checker it uses. The checker must tell a
 * running server from a stopped one. The splash must ask once for an installation folder and keep
 * it in storage, renew a stored session or mark it expired, and report an unreachable server. Each
 * run is a new SplashScreenViewModel over the same storage, so whatever one run stores is what the
 * next run reads.
 */
using System.IO;
using System.Threading.Tasks;
using Gml.Client.Models;
using Gml.Launcher.Core;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using Avalonia.Headless.XUnit;
using Xunit;

namespace Gml.Launcher.Tests;

public class SplashTests
{
    [AvaloniaFact]
    public async Task BackendCheckerTellsOnlineFromOffline()
    {
        await using var sandbox = await Sandbox.StartAsync();

        await sandbox.Checker.UpdateBackendStatus();
        Assert.False(sandbox.Checker.IsOffline);

        await sandbox.StopServerAsync();
        Assert.False(await sandbox.Checker.BackendIsActive());
        await sandbox.Checker.UpdateBackendStatus();
        // GlobalVariables is static state shared by all tests, one reason the assembly runs its
        // tests one at a time.
        Assert.True(GlobalVariables.BackendInactive);
    }

    [AvaloniaFact]
    public async Task FirstStartAsksForAWritableFolderAndRemembersIt()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var splash = new SplashScreenViewModel(sandbox.Storage, sandbox.Manager, sandbox.Checker);

        // The task is not awaited here, because the run waits for the folder choice made below.
        var run = splash.RunAsync();
        await Sandbox.Until(() => splash.IsInstallationFolderSelectionVisible);
        Assert.Equal(560, splash.WindowWidth);

        // The test expects this path to be refused, with the selection staying open for another
        // try.
        await splash.SelectInstallationFolderAsync("/proc/lorlevo");
        Assert.True(splash.HasInstallationFolderError);
        Assert.True(splash.IsInstallationFolderSelectionVisible);

        var folder = Path.Combine(sandbox.Folder, "chosen");
        await splash.SelectInstallationFolderAsync(folder);
        // The run completes only after a usable folder has been chosen.
        await run;
        Assert.False(splash.HasInstallationFolderError);
        Assert.Equal(folder, sandbox.Manager.InstallationDirectory);
        Assert.Null(splash.AuthenticatedUser);

        // The next start takes the stored folder without asking.
        var next = new SplashScreenViewModel(sandbox.Storage, sandbox.Manager, sandbox.Checker);
        await next.RunAsync();
        Assert.False(next.IsInstallationFolderSelectionVisible);
    }

    [AvaloniaFact]
    public async Task StoredSessionIsRenewedOrMarkedExpired()
    {
        await using var sandbox = await Sandbox.StartAsync();
        // A stored folder skips the selection step, so RunAsync goes straight to the stored
        // session.
        await sandbox.Storage.SetAsync(SplashScreenViewModel.InstallationFolderKey, sandbox.Folder);
        var user = (await sandbox.Manager.Auth("Steve", "steve-pass")).User!;
        await LauncherAccountsStorage.SaveAuthenticatedUserAsync(sandbox.Storage, user);

        var splash = new SplashScreenViewModel(sandbox.Storage, sandbox.Manager, sandbox.Checker);
        await splash.RunAsync();
        Assert.Equal("Steve", splash.AuthenticatedUser?.Name);
        var stored = await sandbox.Storage.GetAsync<AuthLauncherUser>("UserInfo");
        // Renewing the session stores a new refresh token in place of the one saved at sign-in.
        Assert.NotEqual(user.RefreshToken, stored!.RefreshToken);

        // A restarted server has forgotten every token: the session is refused and marked expired.
        await sandbox.StartServerAsync();
        splash = new SplashScreenViewModel(sandbox.Storage, sandbox.Manager, sandbox.Checker);
        await splash.RunAsync();
        Assert.Null(splash.AuthenticatedUser);
        var saved = await LauncherAccountsStorage.GetSavedUsersAsync(sandbox.Storage);
        // The account stays listed but can no longer be restored without a password.
        Assert.False(saved[0].CanRestoreSession);
    }

    [AvaloniaFact]
    public async Task UnreachableServerIsToldAndNoSessionIsRestored()
    {
        await using var sandbox = new Sandbox();
        await sandbox.Storage.SetAsync(SplashScreenViewModel.InstallationFolderKey, sandbox.Folder);

        var splash = new SplashScreenViewModel(sandbox.Storage, sandbox.Manager, sandbox.Checker);
        await splash.RunAsync();

        Assert.Contains("недоступен", splash.Status);
        Assert.Null(splash.AuthenticatedUser);
    }
}
