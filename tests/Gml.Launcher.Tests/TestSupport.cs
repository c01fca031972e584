/*
 * Test support shared by every test class. It holds the headless Avalonia app builder and a screen
 * with its own router. It also holds the Sandbox, which owns one test's server, temporary folder,
 * storage, client manager and backend checker. Sandbox registers its services in Splat's global
 * locator and sets the static SiteAccountService.SiteUrl, so tests run one at a time rather than
 * in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Gml.Client;
using Gml.Launcher;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Tests;
using Microsoft.AspNetCore.Builder;
using Gml.Client.Interfaces;
using ReactiveUI;
using Splat;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gml.Launcher.Tests;

public static class TestApp
{
    /// <summary>
    /// With UseHeadlessDrawing false, views render through Skia on the headless platform, so they
    /// lay out and draw as they would on screen.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .UseReactiveUI();
}

/// <summary>The stand-in server on a free loopback port, with a temporary folder and storage for one test.</summary>
public sealed class Sandbox : IAsyncDisposable
{
    private WebApplication? _server;

    /// <summary>
    /// Each sandbox gets a new temporary directory, which DisposeAsync deletes with everything
    /// under it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("lorlevo-").FullName;
    /// <summary>
    /// Sandboxes that are never started keep this address, which the unreachable-server tests rely
    /// on; the first StartServerAsync replaces it.
    /// </summary>
    public string Url { get; private set; } = "http://127.0.0.1:9";
    public StorageService Storage { get; }
    public GmlClientManager Manager { get; private set; }
    public BackendChecker Checker { get; private set; }
    public RoutingState Router => Screen.Router;
    public TestScreen Screen { get; } = new();

    public Sandbox()
    {
        Storage = new StorageService(Path.Combine(Folder, "storage.json"));
        Manager = new GmlClientManager(Url, Path.Combine(Folder, "game"));
        Checker = new BackendChecker(Manager);
        // Registration happens at construction, so a sandbox that is never started still resolves
        // its services through Splat.
        Register();
    }

    public static async Task<Sandbox> StartAsync()
    {
        var sandbox = new Sandbox();
        await sandbox.StartServerAsync();
        return sandbox;
    }

    /// <summary>Starts the server, or restarts it on the same port: a restart forgets every token it gave out.</summary>
    public async Task StartServerAsync()
    {
        // This is true only before any start: no server exists yet and the URL still ends with the
        // initial port.
        var first = _server is null && Url.EndsWith(":9");
        await StopServerAsync();
        // Port 0 lets the system pick a free port on the first start; a restart binds to the saved
        // URL so clients keep the same address.
        _server = StandIn.Build(["--urls", first ? "http://127.0.0.1:0" : Url]);
        await _server.StartAsync();
        if (!first)
            return;

        // The manager and checker are rebuilt for the real address, so anything that captured the
        // earlier ones still points at the initial URL; registering again puts the new ones in
        // Splat.
        Url = _server.Urls.First();
        Manager = new GmlClientManager(Url, Path.Combine(Folder, "game"));
        Checker = new BackendChecker(Manager);
        SiteAccountService.SiteUrl = Url;
        Register();
    }

    // Pages that open other pages leave some services to Splat, as in the launcher.
    private void Register()
    {
        Locator.CurrentMutable.RegisterConstant<IStorageService>(Storage);
        Locator.CurrentMutable.RegisterConstant<IGmlClientManager>(Manager);
        Locator.CurrentMutable.RegisterConstant<IBackendChecker>(Checker);
    }

    public async Task StopServerAsync()
    {
        // Returns at once when no server is running, so stopping twice or before any start does
        // nothing.
        if (_server is null)
            return;
        await _server.StopAsync();
        await _server.DisposeAsync();
        _server = null;
    }

    public async ValueTask DisposeAsync()
    {
        await StopServerAsync();
        Directory.Delete(Folder, true);
    }

    /// <summary>Waits for work the view models start on their own (loading, sign-in) to show.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 15)
    {
        // The waited counter adds up only the 20 ms delays, not real time: with the default 15
        // seconds it throws once waited passes 15000, after 752 checks. If the condition already
        // holds on the first check, it returns without running any UI jobs.
        for (var waited = 0; !condition(); waited += 20)
        {
            if (waited > seconds * 1000)
                throw new TimeoutException("The condition did not hold in time.");
            // Queued UI jobs run before each delay so that dispatcher work can make the condition
            // true.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }
}

public class TestScreen : IScreen
{
    /// <summary>
    /// Each screen owns a new RoutingState, so navigation in one sandbox never shows up in another.
    /// </summary>
    public RoutingState Router { get; } = new();
}
