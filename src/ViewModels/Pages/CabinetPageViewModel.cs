/*
 * Backs the account cabinet page. On construction it queues an initial load through the UI
 * scheduler. That load fetches the player's skin texture and checks the site token stored under
 * the launcher user's name. A valid session is formatted into the display properties by ApplyUser;
 * otherwise ShowLogin brings up the login form. The sign-in, refresh and sign-out commands go
 * through SiteAccountService and the storage service. IsBusy, IsLoginRequired and HasAccount feed
 * the two derived visibility flags through WhenAnyValue subscriptions.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Avalonia.Media;
using Gml.Client.Interfaces;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;
using System.Windows.Input;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// Личный кабинет: аккаунт на lorlevo.org — баланс, статус и выход.
/// </summary>
public class CabinetPageViewModel : PageViewModelBase
{
    /// <summary>
    /// A fixed culture keeps number grouping, decimal separators and month names the same whatever
    /// the machine's locale is.
    /// </summary>
    private static readonly CultureInfo RuCulture = new("ru-RU");

    private readonly ILauncherUser _launcherUser;
    private readonly IGmlClientManager _manager;
    private readonly IStorageService _storageService;

    [Reactive] public string TextureUrl { get; set; }

    [Reactive] public bool IsBusy { get; set; }

    /// <summary>Требуется вход — показываем форму входа.</summary>
    [Reactive] public bool IsLoginRequired { get; set; }

    /// <summary>Есть привязанный аккаунт — показываем карточку.</summary>
    [Reactive] public bool HasAccount { get; set; }

    /// <summary>Блок входа виден, когда требуется вход и нет загрузки.</summary>
    [Reactive] public bool IsLoginVisible { get; set; }

    /// <summary>Карточка аккаунта видна, когда он привязан.</summary>
    [Reactive] public bool IsAccountVisible { get; set; }

    [Reactive] public string SiteLogin { get; set; }
    [Reactive] public string SitePassword { get; set; }
    [Reactive] public string SiteCode { get; set; }
    [Reactive] public bool IsCodeVisible { get; set; }
    [Reactive] public string ErrorText { get; set; }
    [Reactive] public bool HasError { get; set; }

    [Reactive] public string Balance { get; set; }
    [Reactive] public string BalanceCaption { get; set; }
    [Reactive] public string RoleName { get; set; }
    [Reactive] public IBrush RoleBrush { get; set; }
    [Reactive] public IBrush RoleBackground { get; set; }
    [Reactive] public string MemberSince { get; set; }
    [Reactive] public string MemberDays { get; set; }
    [Reactive] public string Email { get; set; }
    [Reactive] public string EmailStatus { get; set; }
    [Reactive] public bool IsEmailVerified { get; set; }
    [Reactive] public string AccountStatus { get; set; }
    [Reactive] public bool IsBanned { get; set; }
    [Reactive] public string SiteId { get; set; }

    public string SiteUrl => "https://lorlevo.org";

    public string UserName { get; }

    public ICommand SignInCommand { get; }

    public ICommand RefreshCommand { get; }

    public ICommand SignOutCommand { get; }

    internal CabinetPageViewModel(
        IScreen? screen,
        ILauncherUser launcherUser,
        IGmlClientManager manager,
        IStorageService? storageService = null)
        : base(screen)
    {
        TextureUrl = string.Empty;
        // Starting busy hides both the login block and the account card until the first
        // LoadAccount finishes.
        IsBusy = true;

        SiteLogin = string.Empty;
        SitePassword = string.Empty;
        SiteCode = string.Empty;
        Balance = "0";
        BalanceCaption = "нуткойнов";
        RoleName = string.Empty;
        RoleBrush = new SolidColorBrush(Color.Parse("#3AAA35"));
        // This is the same green as RoleBrush with alpha 0x26 (38), the alpha ApplyUser uses for
        // any role colour.
        RoleBackground = new SolidColorBrush(Color.Parse("#263AAA35"));
        MemberSince = "—";
        MemberDays = string.Empty;
        Email = "—";
        EmailStatus = string.Empty;
        AccountStatus = string.Empty;
        SiteId = string.Empty;

        _launcherUser = launcherUser;
        _manager = manager;
        // An injected service wins; otherwise the Splat locator is asked, and the constructor
        // throws if neither supplies one.
        _storageService = storageService
                          ?? Splat.Locator.Current.GetService<IStorageService>()
                          ?? throw new Exception("Storage service is not available");

        UserName = launcherUser.Name;
        // The site login field is prefilled with the launcher name, so usually only the password
        // is needed.
        SiteLogin = launcherUser.Name;

        // Sign-in is enabled only when no request is running, the login is not blank and a
        // password is entered. The busy check also blocks a second sign-in while one is pending.
        var canSignIn = this.WhenAnyValue(
            vm => vm.SiteLogin,
            vm => vm.SitePassword,
            vm => vm.IsBusy,
            (login, password, busy) => !busy && !string.IsNullOrWhiteSpace(login) && !string.IsNullOrEmpty(password));
        SignInCommand = ReactiveCommand.CreateFromTask(SignIn, canSignIn);
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAccount);
        SignOutCommand = ReactiveCommand.CreateFromTask(SignOut);

        // Both visibility flags are recomputed on every change of their inputs; while IsBusy is
        // true both are false, so neither block shows during a request.
        this.WhenAnyValue(vm => vm.IsLoginRequired, vm => vm.IsBusy, (login, busy) => login && !busy)
            .Subscribe(visible => IsLoginVisible = visible);
        this.WhenAnyValue(vm => vm.HasAccount, vm => vm.IsBusy, (account, busy) => account && !busy)
            .Subscribe(visible => IsAccountVisible = visible);

        // The initial load goes through the UI scheduler instead of running inline in the
        // constructor.
        RxApp.MainThreadScheduler.Schedule(LoadData);
    }

    private async void LoadData()
    {
        // The texture load is started without awaiting, so the account check runs alongside it;
        // LoadTexture catches and reports its own exceptions.
        LoadTexture();
        await LoadAccount();
    }

    private async Task LoadTexture()
    {
        try
        {
            var texture = await _manager.GetTexturesByName(_launcherUser.Name);
            // The URL falls back from the manager's full skin URL, to the launcher user's own
            // TextureUrl, to an empty string.
            TextureUrl = texture?.FullSkinUrl ?? _launcherUser.TextureUrl ?? string.Empty;
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
        }
    }

    /// <summary>
    /// Проверяет сохранённую сессию; без входа или при сбое показывает форму входа.
    /// </summary>
    private async Task LoadAccount()
    {
        IsBusy = true;
        SetError(null);

        try
        {
            var token = await SiteAccountService.GetTokenAsync(_storageService, _launcherUser.Name);
            if (string.IsNullOrEmpty(token))
            {
                ShowLogin();
                return;
            }

            var result = await SiteAccountService.VerifyAsync(token);
            if (result.IsSuccess)
            {
                await ApplyUser(result.User!);
                return;
            }

            // An "invalid_token" reason means the stored token is dead, so it is deleted and the
            // form is shown with no message. Other failures keep the token and show the service's
            // error text.
            if (result.Reason == "invalid_token")
                await SiteAccountService.RemoveTokenAsync(_storageService, _launcherUser.Name);

            ShowLogin(result.Reason == "invalid_token" ? null : result.ErrorText);
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            // Exceptions such as network failures leave the token stored, so a later Refresh can
            // try it again.
            ShowLogin("Не удалось связаться с сайтом. Проверьте интернет и попробуйте ещё раз.");
        }
        finally
        {
            // Runs on every path, including the early returns, which lets the visibility flags
            // turn on again.
            IsBusy = false;
        }
    }

    private async Task SignIn()
    {
        IsBusy = true;
        SetError(null);

        try
        {
            // The second-factor code is sent only once a previous attempt has revealed the code
            // field; otherwise null is passed.
            var result = await SiteAccountService.AuthenticateAsync(
                SiteLogin, SitePassword, IsCodeVisible ? SiteCode : null);

            if (result.IsSuccess)
            {
                // The token is saved before the user is applied. The password and code are wiped
                // and the code field is hidden, so the next sign-in starts clean.
                await SiteAccountService.SaveTokenAsync(_storageService, _launcherUser.Name, result.User!.AccessToken!);
                SitePassword = string.Empty;
                SiteCode = string.Empty;
                IsCodeVisible = false;
                await ApplyUser(result.User);
                return;
            }

            // When a second factor is required, the code field appears empty and the result's
            // error text is still shown below.
            if (result.Requires2Fa)
            {
                IsCodeVisible = true;
                SiteCode = string.Empty;
            }

            SetError(result.ErrorText);
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
            SetError("Не удалось связаться с сайтом. Проверьте интернет и попробуйте ещё раз.");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SignOut()
    {
        // The token is read before it is removed so it can still be passed to logout. The local
        // copy is removed even when no token exists; IsBusy is not touched here.
        var token = await SiteAccountService.GetTokenAsync(_storageService, _launcherUser.Name);
        await SiteAccountService.RemoveTokenAsync(_storageService, _launcherUser.Name);

        if (!string.IsNullOrEmpty(token))
            SiteAccountService.LogoutAsync(token);

        ShowLogin();
    }

    private async Task ApplyUser(SiteUser user)
    {
        // The token is persisted whenever the user carries one, which also covers tokens returned
        // by VerifyAsync.
        if (!string.IsNullOrEmpty(user.AccessToken))
            await SiteAccountService.SaveTokenAsync(_storageService, _launcherUser.Name, user.AccessToken);

        // Баланс
        var amount = user.Money;
        // Whole amounts get no decimals and fractional ones get two. For example, 1500 becomes "1
        // 500" and 42.37 becomes "42,37" under the ru-RU decimal comma.
        Balance = amount.ToString(amount % 1 == 0 ? "N0" : "N2", RuCulture);
        BalanceCaption = PluralizeCoins(amount);

        // Роль
        RoleName = string.IsNullOrWhiteSpace(user.Role?.Name) ? "Игрок" : user.Role.Name;
        // A missing or unparsable role colour falls back to the default green. The background
        // reuses its RGB with alpha 38, about 15% opacity.
        var roleColor = TryParseColor(user.Role?.Color) ?? Color.Parse("#3AAA35");
        RoleBrush = new SolidColorBrush(roleColor);
        RoleBackground = new SolidColorBrush(Color.FromArgb(38, roleColor.R, roleColor.G, roleColor.B));

        // Участник
        if (user.CreatedAt is { } since)
        {
            MemberSince = since.ToLocalTime().ToString("d MMMM yyyy", RuCulture);
            // Days are truncated toward zero and clamped at 0, so a CreatedAt in the future never
            // shows a negative count. For example, 400.9 days gives 400 and then "дней".
            var days = Math.Max(0, (int)(DateTimeOffset.Now - since).TotalDays);
            MemberDays = $"{days} {Pluralize(days, "день", "дня", "дней")} на проекте";
        }
        else
        {
            MemberSince = "—";
            MemberDays = string.Empty;
        }

        // Почта
        Email = MaskEmail(user.Email);
        IsEmailVerified = user.EmailVerified;
        EmailStatus = user.EmailVerified ? "Почта подтверждена" : "Почта не подтверждена";

        // Состояние
        IsBanned = user.Banned;
        AccountStatus = user.Banned ? "Заблокирован" : "Активен";
        // The ID line appears only for positive IDs.
        SiteId = user.Id > 0 ? $"ID {user.Id}" : string.Empty;

        // These two flags are set last, so the card becomes visible only after every field has
        // been filled.
        IsLoginRequired = false;
        HasAccount = true;
    }

    private void ShowLogin(string? error = null)
    {
        HasAccount = false;
        IsLoginRequired = true;
        // Passing null clears any earlier error.
        SetError(error);
    }

    private void SetError(string? error)
    {
        ErrorText = error;
        HasError = !string.IsNullOrEmpty(error);
    }

    private static Color? TryParseColor(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Values with or without a leading '#' are accepted: "3AAA35" becomes "#3AAA35". Anything
        // Color.TryParse rejects yields null.
        return Color.TryParse(value.StartsWith('#') ? value : "#" + value, out var color) ? color : null;
    }

    /// <summary>Прячет часть почты: u•••@mail.ru.</summary>
    private static string MaskEmail(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return "—";

        var atIndex = email.IndexOf('@');
        // A missing '@', or '@' as the first character, returns the address unchanged.
        if (atIndex <= 0)
            return email;

        var name = email[..atIndex];
        var visible = name.Length <= 2 ? name[..1] : name[..2];
        return visible + new string('•', Math.Max(3, name.Length - visible.Length)) + email[atIndex..];
    }

    /// <summary>Склонение для дробных сумм вроде «42.37 нуткойна».</summary>
    private static string PluralizeCoins(decimal amount)
    {
        // Any fractional amount takes the genitive singular regardless of its digits.
        if (amount % 1 != 0)
            return "нуткойна";

        // Whole amounts are pluralized by their absolute value, so negative balances follow the
        // same word forms.
        return Pluralize((long)Math.Abs(amount), "нуткойн", "нуткойна", "нуткойнов");
    }

    private static string Pluralize(long number, string one, string few, string many)
    {
        // Endings 11–14 always take the "many" form. Otherwise a last digit of 1 takes "one", 2–4
        // takes "few" and the rest take "many". For example, 21 gives "день", 3 gives "дня" and
        // 112 gives "дней". Callers pass only non-negative numbers.
        var mod100 = number % 100;
        if (mod100 is >= 11 and <= 14)
            return many;

        return (number % 10) switch
        {
            1 => one,
            >= 2 and <= 4 => few,
            _ => many,
        };
    }
}
