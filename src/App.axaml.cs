/*
 * Starts the Avalonia app: after XAML loads, OnFrameworkInitializationCompleted registers the
 * shared services and the page views in Splat, then, under a desktop lifetime, shows a splash
 * window. ShowMainWindowAsync runs in the background, waits for the splash view model's RunAsync,
 * takes the main window the splash builds and swaps it in. Services are registered before the
 * splash is created, so they are already in Splat when any window exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Gml.Client;
using Gml.Client.Interfaces;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views.Pages;
using ReactiveUI;
using Splat;
using SplashScreenWindow = Gml.Launcher.Views.SplashScreen.SplashScreen;

namespace Gml.Launcher;

public partial class App : Application
{
    /// <summary>Адрес сервера лаунчера; LORLEVO_API_URL задаёт другой.</summary>
    public static string HostUrl => Environment.GetEnvironmentVariable("LORLEVO_API_URL") ?? "https://launcher.lorlevo.org";

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        RegisterLauncherServices();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var splash = new SplashScreenWindow { DataContext = new SplashScreenViewModel() };
            desktop.MainWindow = splash;
            // The task is discarded, so this method goes on to the base call at once while the
            // splash work keeps running.
            _ = ShowMainWindowAsync(desktop, splash);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Регистрирует сервисы и страницы, которые берут модели представлений из Splat.
    /// </summary>
    public static void RegisterLauncherServices()
    {
        var storage = new StorageService();
        // The client manager gets the server address and the splash view model's default install
        // folder.
        var manager = new GmlClientManager(HostUrl, SplashScreenViewModel.DefaultInstallationFolder);

        Locator.CurrentMutable.RegisterConstant<IStorageService>(storage);
        Locator.CurrentMutable.RegisterConstant<IGmlClientManager>(manager);
        // The backend checker wraps the same manager instance registered above, not a second one.
        Locator.CurrentMutable.RegisterConstant<IBackendChecker>(new BackendChecker(manager));

        // Unlike the constants above, each page view is a factory, so each resolution builds a new
        // view for its view model.
        Locator.CurrentMutable.Register(() => new LoginPageView(), typeof(IViewFor<LoginPageViewModel>));
        Locator.CurrentMutable.Register(() => new OverviewPageView(), typeof(IViewFor<OverviewPageViewModel>));
        Locator.CurrentMutable.Register(() => new CabinetPageView(), typeof(IViewFor<CabinetPageViewModel>));
        Locator.CurrentMutable.Register(() => new ModsPageView(), typeof(IViewFor<ModsPageViewModel>));
        Locator.CurrentMutable.Register(() => new SettingsPageView(), typeof(IViewFor<SettingsPageViewModel>));
    }

    private static async Task ShowMainWindowAsync(IClassicDesktopStyleApplicationLifetime desktop, SplashScreenWindow splash)
    {
        // The splash must finish its work before the main window is taken from it.
        await splash.ViewModel!.RunAsync();

        var mainWindow = splash.GetMainWindow();
        // The main window becomes the lifetime's window before the splash closes, so closing
        // the splash does not end the program.
        desktop.MainWindow = mainWindow;
        mainWindow.Show();
        splash.Close();
    }
}
