/*
 * Drives the login page: password sign-in through the client manager with an optional
 * second-factor step, quick sign-in by renewing a saved account's session, and removal of saved
 * accounts. Both successful sign-in paths go through OpenOverviewAsync, which stores the account
 * and then resets the router to the overview page. IsProcessing is raised around each server call;
 * it turns CanLogin off, which disables LogInCommand and hides the button. The saved-account list
 * is loaded from the constructor without waiting and is reloaded after any change to stored
 * accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Launcher.Models;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// Вход в лаунчер: пароль, второй фактор и сохранённые аккаунты.
/// </summary>
public class LoginPageViewModel : PageViewModelBase
{
    private const string ServerUnavailableText = "Сервер недоступен. Проверьте подключение и попробуйте ещё раз.";

    private readonly IGmlClientManager _manager;
    private readonly IStorageService _storageService;

    public string Title => "Добро пожаловать в Lorlevo";

    public string Description => "Войдите в аккаунт проекта, чтобы играть на наших серверах. Лаунчер запомнит вход.";

    public string AccountsTitle => "Сохранённые аккаунты";

    public string AccountsDescription => "Быстрый вход без пароля, пока сессия аккаунта активна.";

    [Reactive] public IReadOnlyList<LauncherAccountItem> SavedAccounts { get; set; } = [];
    [Reactive] public bool HasSavedAccounts { get; set; }
    [Reactive] public bool ShowNewAccountLabel { get; set; }
    [Reactive] public string Login { get; set; } = string.Empty;
    [Reactive] public string Password { get; set; } = string.Empty;
    [Reactive] public string TwoFactorCode { get; set; } = string.Empty;
    [Reactive] public IReadOnlyList<string> Errors { get; set; } = [];
    [Reactive] public bool IsTwoFactorEnabled { get; set; }
    [Reactive] public bool IsProcessing { get; set; }
    [Reactive] public bool IsLoginButtonVisible { get; set; } = true;
    [Reactive] public bool CanLogin { get; set; }

    public ReactiveCommand<Unit, Unit> LogInCommand { get; }

    public ReactiveCommand<Unit, Unit> ConfirmTwoFactorCommand { get; }

    public ReactiveCommand<AuthLauncherUser, Unit> LoginWithAccountCommand { get; }

    public ReactiveCommand<AuthLauncherUser, Unit> RemoveAccountCommand { get; }

    public LoginPageViewModel(IScreen? screen, IGmlClientManager? manager = null, IStorageService? storageService = null)
        : base(screen)
    {
        // Services passed in are used first, then Splat; a missing registration fails here with
        // ServiceNotFoundException.
        _manager = manager ?? Locator.Current.GetService<IGmlClientManager>()
            ?? throw new ServiceNotFoundException(typeof(IGmlClientManager));
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>()
            ?? throw new ServiceNotFoundException(typeof(IStorageService));

        // A login of only spaces blocks sign-in, but a password of only spaces is accepted.
        this.WhenAnyValue(vm => vm.Login, vm => vm.Password, vm => vm.IsProcessing,
                (login, password, busy) => !busy && !string.IsNullOrWhiteSpace(login) && !string.IsNullOrEmpty(password))
            .Subscribe(canLogin => CanLogin = canLogin);
        this.WhenAnyValue(vm => vm.IsProcessing).Subscribe(busy => IsLoginButtonVisible = !busy);

        // Only password login is gated by CanLogin; the other three commands have no condition.
        LogInCommand = ReactiveCommand.CreateFromTask(() => SignInAsync(null), this.WhenAnyValue(vm => vm.CanLogin));
        // TwoFactorCode is read each time the command runs, not when it is created.
        ConfirmTwoFactorCommand = ReactiveCommand.CreateFromTask(() => SignInAsync(TwoFactorCode));
        LoginWithAccountCommand = ReactiveCommand.CreateFromTask<AuthLauncherUser>(LoginWithAccountAsync);
        RemoveAccountCommand = ReactiveCommand.CreateFromTask<AuthLauncherUser>(RemoveAccountAsync);

        // Not awaited, so the page can show before the account list fills in.
        _ = LoadAccountsAsync();
    }

    /// <summary>
    /// Перечитывает сохранённые аккаунты; текущий («UserInfo») отмечается активным.
    /// </summary>
    public async Task LoadAccountsAsync()
    {
        var savedUsers = await LauncherAccountsStorage.GetSavedUsersAsync(_storageService);
        var currentUser = await _storageService.GetAsync<AuthLauncherUser>("UserInfo");

        // With no current user stored, no item is flagged active.
        SavedAccounts = savedUsers
            .Select(user => new LauncherAccountItem(user,
                currentUser is not null && LauncherAccountsStorage.IsSameUser(user, currentUser)))
            .ToList();
        HasSavedAccounts = SavedAccounts.Count > 0;
        ShowNewAccountLabel = HasSavedAccounts;
    }

    private async Task SignInAsync(string? twoFactorCode)
    {
        IsProcessing = true;
        // The previous attempt's message is cleared while this one runs.
        Errors = [];

        try
        {
            var result = await _manager.Auth(Login, Password, twoFactorCode);
            if (result.IsSuccess)
            {
                IsTwoFactorEnabled = false;
                // The password is cleared so it doesn't stay in the form.
                Password = string.Empty;
                await OpenOverviewAsync(result.User!);
                return;
            }

            // A missing code opens the dialog with an empty field; a wrong one keeps it open.
            if (result.Requires2Fa && !IsTwoFactorEnabled)
            {
                // Trace: a first attempt without a code returns Requires2Fa, so the dialog opens
                // with an empty field. A wrong code then returns Requires2Fa again, but the dialog
                // is already open, so the typed code stays and only the error changes.
                IsTwoFactorEnabled = true;
                TwoFactorCode = string.Empty;
            }

            Errors = [result.Message ?? "Не удалось войти."];
        }
        catch (HttpRequestException e)
        {
            SentrySdk.CaptureException(e);
            // Network failures get a fixed message; any other exception shows its own text.
            Errors = [ServerUnavailableText];
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            Errors = [e.Message];
        }
        finally
        {
            // IsProcessing is reset on every path, which turns CanLogin back on when the form is
            // still valid.
            IsProcessing = false;
        }
    }

    private async Task LoginWithAccountAsync(AuthLauncherUser user)
    {
        // Without a restorable session, the account only prefills the login name.
        if (!user.CanRestoreSession)
        {
            FillForm(user);
            return;
        }

        IsProcessing = true;
        Errors = [];

        // Only HttpRequestException is handled here; other exceptions leave through the command.
        try
        {
            var renewed = await _manager.RefreshSession(user);
            if (renewed is null)
            {
                // The server refused the tokens: the account stays listed but waits for its password.
                await LauncherAccountsStorage.MarkSessionExpiredAsync(_storageService, user);
                // The list is reloaded before the form is filled, so the account shows as expired.
                await LoadAccountsAsync();
                FillForm(user);
                return;
            }

            await OpenOverviewAsync(renewed);
        }
        catch (HttpRequestException e)
        {
            SentrySdk.CaptureException(e);
            Errors = [ServerUnavailableText];
        }
        finally
        {
            IsProcessing = false;
        }
    }

    private async Task RemoveAccountAsync(AuthLauncherUser user)
    {
        await LauncherAccountsStorage.RemoveSavedUserAsync(_storageService, user);

        var currentUser = await _storageService.GetAsync<AuthLauncherUser>("UserInfo");
        // If the removed account was the stored current one, "UserInfo" is cleared too.
        if (currentUser is not null && LauncherAccountsStorage.IsSameUser(currentUser, user))
            await _storageService.SetAsync<AuthLauncherUser?>("UserInfo", null);

        await LoadAccountsAsync();
    }

    private async Task OpenOverviewAsync(ILauncherUser user)
    {
        // The account is saved before navigating. NavigateAndReset clears the stack, so going back
        // can't return to login, and nothing happens until Subscribe starts it.
        await LauncherAccountsStorage.SaveAuthenticatedUserAsync(_storageService, user);
        HostScreen.Router.NavigateAndReset
            .Execute(new OverviewPageViewModel(HostScreen, user, _manager, _storageService))
            .Subscribe();
    }

    private void FillForm(ILauncherUser user)
    {
        // The password is emptied so the user must type it again.
        Login = user.Name;
        Password = string.Empty;
    }
}
