using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Аккаунт на сайте: вход, проверка сессии и выход через API сайта.
/// </summary>
public static class SiteAccountService
{
    private const string TokensKey = "SiteTokens";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// Адрес сайта; переменная окружения LORLEVO_SITE_URL позволяет указать другой (например, для тестов).
    /// </summary>
    public static string SiteUrl { get; set; } =
        Environment.GetEnvironmentVariable("LORLEVO_SITE_URL") is { Length: > 0 } url ? url : "https://lorlevo.org";

    /// <summary>
    /// Возвращает сохранённый токен сайта для аккаунта лаунчера.
    /// </summary>
    public static async Task<string?> GetTokenAsync(IStorageService storage, string launcherUserName)
    {
        var tokens = await storage.GetAsync<Dictionary<string, string>>(TokensKey);
        return tokens != null && tokens.TryGetValue(launcherUserName, out var token) ? token : null;
    }

    /// <summary>
    /// Сохраняет токен сайта для аккаунта лаунчера.
    /// </summary>
    public static async Task SaveTokenAsync(IStorageService storage, string launcherUserName, string token)
    {
        var tokens = await storage.GetAsync<Dictionary<string, string>>(TokensKey) ?? new Dictionary<string, string>();
        tokens[launcherUserName] = token;
        await storage.SetAsync(TokensKey, tokens);
    }

    /// <summary>
    /// Забывает токен сайта для аккаунта лаунчера.
    /// </summary>
    public static async Task RemoveTokenAsync(IStorageService storage, string launcherUserName)
    {
        var tokens = await storage.GetAsync<Dictionary<string, string>>(TokensKey);
        if (tokens != null && tokens.Remove(launcherUserName))
            await storage.SetAsync(TokensKey, tokens);
    }

    /// <summary>
    /// Вход на сайт по логину или почте и паролю; код второго фактора передаётся, когда сайт его запросил.
    /// </summary>
    public static async Task<SiteAuthResult> AuthenticateAsync(string login, string password, string? code)
    {
        using var response = await Http.PostAsJsonAsync(Url("site/api/auth/login"),
            new { login, password, code = string.IsNullOrWhiteSpace(code) ? null : code.Trim() }, Json);
        return await ReadResult(response);
    }

    /// <summary>
    /// Проверяет токен сайта и возвращает аккаунт; отклонённый токен даёт Reason "invalid_token".
    /// </summary>
    public static async Task<SiteAuthResult> VerifyAsync(string token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, Url("site/api/auth/verify"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await Http.SendAsync(request);
        var result = await ReadResult(response);
        // The site may leave out the token when it stays the same, and the caller keeps what it has.
        if (result.User != null && string.IsNullOrEmpty(result.User.AccessToken))
            result.User.AccessToken = token;
        return result;
    }

    /// <summary>
    /// Завершает сессию на сайте; ответ сайта не важен, локальный выход уже сделан.
    /// </summary>
    public static async Task LogoutAsync(string token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Url("site/api/auth/logout"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await Http.SendAsync(request);
    }

    private static Uri Url(string path) => new(new Uri(SiteUrl.TrimEnd('/') + "/"), path);

    private static async Task<SiteAuthResult> ReadResult(HttpResponseMessage response)
    {
        Reply? reply = null;
        try
        {
            reply = await response.Content.ReadFromJsonAsync<Reply>(Json);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            // Not JSON (e.g. a proxy's error page): handled below by the status code.
        }

        if (response.IsSuccessStatusCode && reply?.User != null)
        {
            reply.User.AccessToken = reply.Token;
            return new SiteAuthResult { IsSuccess = true, User = reply.User };
        }

        return new SiteAuthResult
        {
            Reason = reply?.Reason,
            Requires2Fa = reply?.Requires2fa == true,
            ErrorText = reply?.Error ?? $"Сайт ответил ошибкой (код {(int)response.StatusCode}).",
        };
    }

    private sealed class Reply
    {
        public string? Token { get; set; }
        public SiteUser? User { get; set; }
        public string? Error { get; set; }
        public string? Reason { get; set; }
        public bool Requires2fa { get; set; }
    }
}

/// <summary>
/// Ответ сайта на вход или проверку сессии.
/// </summary>
public class SiteAuthResult
{
    public bool IsSuccess { get; set; }
    public SiteUser? User { get; set; }
    /// <summary>Машинная причина отказа, например "invalid_token".</summary>
    public string? Reason { get; set; }
    /// <summary>Текст ошибки от сайта для показа пользователю.</summary>
    public string? ErrorText { get; set; }
    public bool Requires2Fa { get; set; }
}

/// <summary>
/// Аккаунт на сайте.
/// </summary>
public class SiteUser
{
    /// <summary>Токен сессии сайта.</summary>
    public string? AccessToken { get; set; }
    public decimal Money { get; set; }
    public SiteRole? Role { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public string? Email { get; set; }
    public bool EmailVerified { get; set; }
    public bool Banned { get; set; }
    public int Id { get; set; }
}

/// <summary>
/// Роль аккаунта на сайте.
/// </summary>
public class SiteRole
{
    public string? Name { get; set; }
    public string? Color { get; set; }
}
