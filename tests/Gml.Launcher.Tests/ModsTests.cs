/*
 * Covers the mods page opened from the overview. It checks the mod list, the display text produced
 * by the two converters, and going back to the same overview. It also checks switching mods on and
 * off, which renames their jar files in the Modded profile's mods folder. The all-mods state has
 * three values: true when all are on, false when all are off and null when mixed. A later Play
 * must keep the files as they were chosen.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;
using Xunit;

namespace Gml.Launcher.Tests;

public class ModsTests
{
    private static async Task<ModsPageViewModel> OpenMods(Sandbox sandbox, OverviewPageViewModel overview)
    {
        await overview.GoToModsCommand.Execute();
        var page = Assert.IsType<ModsPageViewModel>(sandbox.Router.GetCurrentViewModel());
        // Mods arrive asynchronously after navigation, so the page is returned only once HasMods
        // is true.
        await Sandbox.Until(() => page.HasMods);
        return page;
    }

    [AvaloniaFact]
    public async Task ModsAreListedWithTheirTitlesAndDescriptions()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox);
        var page = await OpenMods(sandbox, overview);

        Assert.Same(overview, page.SandboxViewModel);
        Assert.Equal(2, page.ModsCount);
        var minimap = page.Mods.Single(mod => mod.Name == "minimap");
        // The converters receive the mod and the page together, as a multi-binding would pass
        // them, and look the mod up in the page's details.
        object?[] values = [minimap, page];
        Assert.Equal("Мини-карта", new ModsNameConverter().Convert(values, typeof(string), null, CultureInfo.InvariantCulture));

        // A mod the page holds no details for falls back to its own name and a plain text.
        object?[] unknown = [new ExternalModReadDto("extra"), page];
        Assert.Equal("extra", new ModsNameConverter().Convert(unknown, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("Описание отсутствует", new ModsDescriptionConverter().Convert(unknown, typeof(string), null, CultureInfo.InvariantCulture));

        await page.BackToSandboxControlCommand.Execute();
        Assert.Same(overview, sandbox.Router.GetCurrentViewModel());
    }

    [AvaloniaFact]
    public async Task SwitchingModsMovesTheirFilesAndPlayKeepsTheChoice()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var overview = await OverviewTests.SignedIn(sandbox);
        var page = await OpenMods(sandbox, overview);
        var mods = Path.Combine(sandbox.Manager.GetProfileDirectory("Modded"), "mods");

        // Not downloaded yet, the mods count as on, so the box switches them all off.
        Assert.Equal(true, page.IsAllModsEnabled);
        await page.ToggleAllModsCommand.Execute();
        Assert.Equal(false, page.IsAllModsEnabled);
        Assert.Equal("Включить все", page.ToggleAllText);
        // A switched-off mod lies on disk with .disabled appended to its file name.
        Assert.True(File.Exists(Path.Combine(mods, "shaders.jar.disabled")));

        // The check box flips the mod before its command runs.
        var minimap = page.Mods.Single(mod => mod.Name == "minimap");
        minimap.IsEnabled = true;
        await page.ToggleExternalModCommand.Execute(minimap);
        Assert.True(File.Exists(Path.Combine(mods, "minimap.jar")));
        Assert.Equal(1, page.ModsEnabledCount);
        // One of two mods on gives the mixed state, null.
        Assert.Null(page.IsAllModsEnabled);
        Assert.True(page.IsUnsavedChanges);

        await overview.StartGameCommand.Execute();
        // Play leaves shaders.jar disabled instead of downloading it back under its enabled name.
        Assert.False(File.Exists(Path.Combine(mods, "shaders.jar")));

        // From the mixed state, toggling all switches every mod on, which brings shaders.jar back
        // under its plain name.
        await page.ToggleAllModsCommand.Execute();
        Assert.Equal(2, page.ModsEnabledCount);
        Assert.True(File.Exists(Path.Combine(mods, "shaders.jar")));
    }
}
