using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Base;
using Gml.Launcher.ViewModels.Components;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// Главная: профили, новости, запуск и переустановка клиента.
/// </summary>
public class OverviewPageViewModel : PageViewModelBase
{
    /// <summary>Данные игрока, которые переустановка сохраняет, пока не отмечено их удаление.</summary>
    private static readonly string[] UserDataEntries =
        ["config", "options.txt", "servers.dat", "screenshots", "resourcepacks", "shaderpacks"];

    private readonly ILauncherUser _user;
    private readonly IGmlClientManager _manager;
    private readonly IStorageService _storageService;
    private readonly IBackendChecker _backendChecker;

    public ListViewModel ListViewModel { get; } = new();

    [Reactive] public IReadOnlyList<LauncherNewsItem> NewsItems { get; set; } = [];
    [Reactive] public bool IsBackendInactive { get; set; }
    [Reactive] public bool IsBackgroundVisible { get; set; }
    [Reactive] public string BackgroundSource { get; set; } = string.Empty;
    [Reactive] public string WindowTitle { get; set; } = string.Empty;
    [Reactive] public bool HasMods { get; set; }
    [Reactive] public bool IsProcessing { get; set; }
    [Reactive] public string Headline { get; set; } = string.Empty;
    [Reactive] public string Description { get; set; } = string.Empty;
    [Reactive] public double LoadingPercentage { get; set; }
    [Reactive] public string Speed { get; set; } = string.Empty;
    [Reactive] public bool IsReinstallDialogOpen { get; set; }
    [Reactive] public bool RemoveUserData { get; set; }

    public string LauncherVersion { get; } = $"Версия {typeof(OverviewPageViewModel).Assembly.GetName().Version?.ToString(3)}";

    public ReactiveCommand<Unit, Unit> HomeCommand { get; }
    public ReactiveCommand<Unit, Unit> LogoutCommand { get; }
    public ReactiveCommand<Unit, Unit> ProfileCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToSettingsCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToModsCommand { get; }
    public ReactiveCommand<Unit, Unit> StartGameCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowReinstallDialogCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelReinstallCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmReinstallCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    public OverviewPageViewModel(IScreen? screen, ILauncherUser user, IGmlClientManager? manager = null,
        IStorageService? storageService = null, IBackendChecker? backendChecker = null)
        : base(screen)
    {
        _user = user;
        _manager = manager ?? Locator.Current.GetService<IGmlClientManager>()
            ?? throw new ServiceNotFoundException(typeof(IGmlClientManager));
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>()
            ?? throw new ServiceNotFoundException(typeof(IStorageService));
        _backendChecker = backendChecker ?? Locator.Current.GetService<IBackendChecker>()
            ?? new BackendChecker(_manager);

        this.WhenAnyValue(vm => vm.ListViewModel.SelectedProfile).Subscribe(profile =>
        {
            BackgroundSource = profile?.Background ?? string.Empty;
            IsBackgroundVisible = !string.IsNullOrEmpty(BackgroundSource);
            WindowTitle = profile?.Name ?? string.Empty;
            HasMods = profile?.HasMods ?? false;
        });

        HomeCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        LogoutCommand = ReactiveCommand.CreateFromTask(LogoutAsync);
        ProfileCommand = ReactiveCommand.Create(() =>
            Navigate(new CabinetPageViewModel(HostScreen, _user, _manager, _storageService)));
        GoToSettingsCommand = ReactiveCommand.Create(() =>
            Navigate(new SettingsPageViewModel(HostScreen, _storageService)));
        GoToModsCommand = ReactiveCommand.Create(() =>
            Navigate(new ModsPageViewModel(HostScreen, this, ListViewModel.SelectedProfile!, _user, _manager)),
            this.WhenAnyValue(vm => vm.ListViewModel.SelectedProfile).Select(profile => profile is not null));
        StartGameCommand = ReactiveCommand.CreateFromTask(StartGameAsync);
        ShowReinstallDialogCommand = ReactiveCommand.Create(() => { IsReinstallDialogOpen = true; });
        CancelReinstallCommand = ReactiveCommand.Create(() => { IsReinstallDialogOpen = false; });
        ConfirmReinstallCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsReinstallDialogOpen = false;
            if (ListViewModel.SelectedProfile is not { } profile)
                return;

            DeleteClientFiles(profile, keepUserData: !RemoveUserData);
            // Through the command, so Play stays disabled while this game runs.
            await StartGameCommand.Execute();
        });
        DeleteCommand = ReactiveCommand.Create(() =>
        {
            if (ListViewModel.SelectedProfile is { } profile)
                DeleteClientFiles(profile, keepUserData: false);
        });

        _ = LoadAsync();
    }

    /// <summary>
    /// Загружает профили, новости и состояние сервера.
    /// </summary>
    public async Task LoadAsync()
    {
        await _backendChecker.UpdateBackendStatus();
        IsBackendInactive = _backendChecker.IsOffline;
        if (IsBackendInactive)
            return;

        try
        {
            var selectedName = ListViewModel.SelectedProfile?.Name;
            var profiles = await _manager.GetProfiles(_user);
            ListViewModel.Profiles.Clear();
            foreach (var profile in profiles)
                ListViewModel.Profiles.Add(profile);
            // The profile picked before a reload stays picked while the server still has it.
            ListViewModel.SelectedProfile = profiles.FirstOrDefault(p => p.Name == selectedName) ?? profiles.FirstOrDefault();

            var news = await _manager.GetNews();
            NewsItems = news.Select(item => new LauncherNewsItem(item.Title, item.Content, item.Date, item.Url)).ToList();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            IsBackendInactive = true;
        }
    }

    private async Task StartGameAsync()
    {
        if (ListViewModel.SelectedProfile is not { } profile)
            return;

        IsProcessing = true;
        ShowProgress("Проверяем файлы клиента", profile.Name, 0, string.Empty);

        try
        {
            var progress = new Progress<DownloadProgress>(p => ShowProgress(
                "Загружаем клиент",
                $"Осталось файлов: {p.FilesLeft} из {p.FilesTotal}",
                p.Percentage,
                $"{p.BytesPerSecond / 1024d / 1024d:0.00} МБ/с"));
            await _manager.DownloadFiles(profile.Name, _user, progress);

            var memory = await _storageService.GetAsync<int?>(SettingsPageViewModel.MemoryKey) ?? SettingsPageViewModel.DefaultMemory;
            var process = await _manager.StartGame(profile, _user, memory);
            ShowProgress("Игра запущена", $"{profile.Name}: закройте игру, чтобы вернуться", 100, string.Empty);
            await process.WaitForExitAsync();
            IsProcessing = false;
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            // The bar stays up with the failure until the next action, as the page has no other place for it.
            ShowProgress("Не удалось запустить игру", e.Message, 0, string.Empty);
        }
    }

    private void ShowProgress(string headline, string description, double percentage, string speed)
    {
        Headline = headline;
        Description = description;
        LoadingPercentage = percentage;
        Speed = speed;
    }

    private void DeleteClientFiles(ProfileReadDto profile, bool keepUserData)
    {
        var directory = new DirectoryInfo(_manager.GetProfileDirectory(profile.Name));
        if (!directory.Exists)
            return;

        foreach (var entry in directory.EnumerateFileSystemInfos())
        {
            if (keepUserData && UserDataEntries.Contains(entry.Name))
                continue;

            if (entry is DirectoryInfo folder)
                folder.Delete(true);
            else
                entry.Delete();
        }
    }

    private async Task LogoutAsync()
    {
        // Only the current account is cleared; the saved list stays for a quick sign-in.
        await _storageService.SetAsync<AuthLauncherUser?>("UserInfo", null);
        HostScreen.Router.NavigateAndReset
            .Execute(new LoginPageViewModel(HostScreen, _manager, _storageService))
            .Subscribe();
    }

    private void Navigate(IRoutableViewModel page) => HostScreen.Router.Navigate.Execute(page).Subscribe();
}
