using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels;

/// <summary>
/// Заставка: папка установки, проверка сервера и восстановление сессии.
/// </summary>
public class SplashScreenViewModel : WindowViewModelBase
{
    /// <summary>Ключ хранилища с выбранной папкой установки.</summary>
    public const string InstallationFolderKey = "InstallationFolder";

    public static string DefaultInstallationFolder { get; } = Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "LorlevoLauncher");

    private readonly IStorageService _storageService;
    private readonly IGmlClientManager _manager;
    private readonly IBackendChecker _backendChecker;
    private readonly TaskCompletionSource<string> _folderChosen = new();

    [Reactive] public double WindowWidth { get; set; } = 300;
    [Reactive] public double WindowHeight { get; set; } = 300;
    [Reactive] public bool IsInstallationFolderSelectionVisible { get; set; }
    [Reactive] public bool IsIndeterminate { get; set; } = true;
    [Reactive] public double Progress { get; set; }
    [Reactive] public string Status { get; set; } = "Запуск…";
    [Reactive] public string InstallationFolderPath { get; set; } = DefaultInstallationFolder;
    [Reactive] public string? InstallationFolderError { get; set; }
    [Reactive] public bool HasInstallationFolderError { get; set; }

    /// <summary>Аккаунт, чья сессия восстановлена; null — откроется страница входа.</summary>
    public ILauncherUser? AuthenticatedUser { get; private set; }

    public SplashScreenViewModel(IStorageService? storageService = null, IGmlClientManager? manager = null,
        IBackendChecker? backendChecker = null)
    {
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>()
            ?? throw new ServiceNotFoundException(typeof(IStorageService));
        _manager = manager ?? Locator.Current.GetService<IGmlClientManager>()
            ?? throw new ServiceNotFoundException(typeof(IGmlClientManager));
        _backendChecker = backendChecker ?? Locator.Current.GetService<IBackendChecker>()
            ?? throw new ServiceNotFoundException(typeof(IBackendChecker));
    }

    /// <summary>
    /// Проходит шаги запуска; завершается, когда можно открывать главное окно.
    /// </summary>
    public async Task RunAsync()
    {
        SetStep("Проверяем папку установки…", 0);
        var folder = await _storageService.GetAsync<string>(InstallationFolderKey);
        if (string.IsNullOrEmpty(folder))
        {
            // The window grows for the choice and shrinks back once a usable folder is stored.
            (WindowWidth, WindowHeight) = (560, 440);
            IsInstallationFolderSelectionVisible = true;
            folder = await _folderChosen.Task;
            IsInstallationFolderSelectionVisible = false;
            (WindowWidth, WindowHeight) = (300, 300);
        }

        _manager.InstallationDirectory = folder;

        SetStep("Проверяем соединение с сервером…", 33);
        await _backendChecker.UpdateBackendStatus();
        if (_backendChecker.IsOffline)
        {
            SetStep("Сервер недоступен. Попробуйте позже.", 100);
            return;
        }

        SetStep("Восстанавливаем сессию…", 66);
        await RestoreSessionAsync();
        SetStep("Готово", 100);
    }

    public async Task SelectInstallationFolderAsync(string path)
    {
        try
        {
            // Creating the folder and a probe file proves it can hold the client's files.
            Directory.CreateDirectory(path);
            var probe = Path.Combine(path, ".write-test");
            await File.WriteAllTextAsync(probe, string.Empty);
            File.Delete(probe);
        }
        catch (Exception e)
        {
            InstallationFolderError = $"В эту папку нельзя сохранить файлы: {e.Message}";
            HasInstallationFolderError = true;
            return;
        }

        InstallationFolderPath = path;
        InstallationFolderError = null;
        HasInstallationFolderError = false;
        await _storageService.SetAsync(InstallationFolderKey, path);
        _folderChosen.TrySetResult(path);
    }

    public Task UseDefaultInstallationFolderAsync() => SelectInstallationFolderAsync(DefaultInstallationFolder);

    private async Task RestoreSessionAsync()
    {
        var user = await _storageService.GetAsync<AuthLauncherUser>("UserInfo");
        if (user is null || !user.CanRestoreSession)
            return;

        try
        {
            var renewed = await _manager.RefreshSession(user);
            if (renewed is null)
            {
                await LauncherAccountsStorage.MarkSessionExpiredAsync(_storageService, user);
                return;
            }

            await LauncherAccountsStorage.SaveAuthenticatedUserAsync(_storageService, renewed);
            AuthenticatedUser = renewed;
        }
        catch (HttpRequestException e)
        {
            // The server vanished between the check and the renewal: the login page opens.
            SentrySdk.CaptureException(e);
        }
    }

    private void SetStep(string status, double progress)
    {
        Status = status;
        Progress = progress;
        IsIndeterminate = progress is > 0 and < 100;
    }
}
