/*
 * Drives the overview page's game commands end to end against a running sandbox server, then
 * checks the files left on disk. Each test signs in through OverviewTests.SignedIn and works in
 * the profile folder that the client manager reports. Play is checked three ways: the launched
 * game's log, the progress texts it shows, and a second run that repairs only a changed file. The
 * other tests cover a failed launch with the server stopped, reinstalling with and without user
 * data, and deleting a profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;
using Xunit;

namespace Gml.Launcher.Tests;

public class GameTests
{
    [AvaloniaFact]
    public async Task PlayDownloadsWhatIsMissingAndStartsTheGameWithTheSetMemory()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox);
        var settings = new SettingsPageViewModel(sandbox.Screen, sandbox.Storage);
        await settings.LoadAsync();
        // The memory set here must reach the launch, because the game's log is later expected to
        // contain memory=3072.
        settings.MemoryMb = 3072;
        var descriptions = new List<string>();
        // WhenAnyValue emits the current Description and then every change, so the list records
        // each progress text shown during Play; the last one expected counts 0 files left of 5.
        overview.WhenAnyValue(vm => vm.Description).Subscribe(descriptions.Add);

        await overview.StartGameCommand.Execute();

        var folder = sandbox.Manager.GetProfileDirectory("Modded");
        var log = await File.ReadAllTextAsync(Path.Combine(folder, "logs", "latest.log"));
        Assert.Contains("user=Steve", log);
        Assert.Contains("memory=3072", log);
        Assert.Contains("Осталось файлов: 0 из 5", descriptions);
        Assert.False(overview.IsProcessing);

        // A second Play fetches only the file that was changed on the disk.
        var config = Path.Combine(folder, "config", "client.toml");
        var original = await File.ReadAllTextAsync(config);
        await File.WriteAllTextAsync(config, "changed");
        var core = Path.Combine(folder, "mods", "core.jar");
        // This timestamp shows whether the next Play writes the unchanged jar again; equal times
        // mean it was left alone.
        var coreWritten = File.GetLastWriteTimeUtc(core);
        await overview.StartGameCommand.Execute();
        Assert.Equal(original, await File.ReadAllTextAsync(config));
        Assert.Equal(coreWritten, File.GetLastWriteTimeUtc(core));
    }

    [AvaloniaFact]
    public async Task FailedPlayIsReportedAndThePageStaysUsable()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox);
        // Stopping the server after sign-in leaves the profiles loaded while the launch itself
        // cannot reach the server.
        await sandbox.StopServerAsync();

        await overview.StartGameCommand.Execute();

        Assert.Equal("Не удалось запустить игру", overview.Headline);
        var canPlay = false;
        using var _ = overview.StartGameCommand.CanExecute.Subscribe(value => canPlay = value);
        // CanExecute may turn true again only after the failure has been handled, so the test
        // polls it instead of reading it once.
        await Sandbox.Until(() => canPlay);
    }

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ReinstallKeepsTheUserDataUnlessAskedToRemoveIt(bool removeUserData)
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox, "Survival");
        var folder = sandbox.Manager.GetProfileDirectory("Survival");
        Directory.CreateDirectory(Path.Combine(folder, "screenshots"));
        await File.WriteAllTextAsync(Path.Combine(folder, "options.txt"), "fov=90");
        await File.WriteAllTextAsync(Path.Combine(folder, "leftover.bin"), "old");

        await overview.ShowReinstallDialogCommand.Execute();
        Assert.True(overview.IsReinstallDialogOpen);
        // With false, options.txt and screenshots must survive and with true both are gone;
        // leftover.bin is removed and game.sh is put back in both cases.
        overview.RemoveUserData = removeUserData;
        await overview.ConfirmReinstallCommand.Execute();

        Assert.False(overview.IsReinstallDialogOpen);
        Assert.False(File.Exists(Path.Combine(folder, "leftover.bin")));
        Assert.True(File.Exists(Path.Combine(folder, "game.sh")));
        Assert.Equal(!removeUserData, File.Exists(Path.Combine(folder, "options.txt")));
        Assert.Equal(!removeUserData, Directory.Exists(Path.Combine(folder, "screenshots")));
    }

    [AvaloniaFact]
    public async Task DeleteEmptiesTheProfileFolder()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox, "Survival");
        var folder = sandbox.Manager.GetProfileDirectory("Survival");
        Directory.CreateDirectory(Path.Combine(folder, "config"));
        await File.WriteAllTextAsync(Path.Combine(folder, "options.txt"), "fov=90");

        await overview.DeleteCommand.Execute();

        // EnumerateFileSystemEntries throws when the directory is missing, so this also requires
        // the profile folder itself to remain.
        Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
    }
}
