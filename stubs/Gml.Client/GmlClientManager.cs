// Stand-in for the Gml.Client library: does its work over HTTP against the server at HostUri.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;
using Gml.Web.Api.Dto.Web;

namespace Gml.Client;

public class GmlClientManager : IGmlClientManager
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    // A short timeout: the check only tells whether the server is up.
    private static readonly HttpClient CheckClient = new() { Timeout = TimeSpan.FromSeconds(5) };

    private readonly HttpClient _http;

    public GmlClientManager(string hostUrl, string installationDirectory)
    {
        HostUri = BaseUri(hostUrl);
        InstallationDirectory = installationDirectory;
        _http = new HttpClient { BaseAddress = HostUri };
    }

    public Uri HostUri { get; }

    public string InstallationDirectory { get; set; }

    /// <summary>True when the server answers its check endpoint; an unreachable one throws.</summary>
    public static async Task<bool> CheckApiAsync(string host)
    {
        using var response = await CheckClient.GetAsync(new Uri(BaseUri(host), "api/v1/check"));
        return response.IsSuccessStatusCode;
    }

    public async Task<AuthResult> Auth(string login, string password, string? twoFactorCode = null)
    {
        using var response = await _http.PostAsJsonAsync("api/v1/auth/signin",
            new { login, password, twoFactorCode }, Json);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.BadRequest or HttpStatusCode.Forbidden)
        {
            var error = await ReadError(response);
            return new AuthResult { Message = error?.Message ?? "Неверный логин или пароль", Requires2Fa = error?.Requires2fa == true };
        }

        response.EnsureSuccessStatusCode();
        var session = await response.Content.ReadFromJsonAsync<SessionReply>(Json);
        return new AuthResult { IsSuccess = true, User = ToUser(session!) };
    }

    public async Task<AuthLauncherUser?> RefreshSession(ILauncherUser user)
    {
        using var response = await _http.PostAsJsonAsync("api/v1/auth/refresh",
            new { accessToken = user.AccessToken, refreshToken = user.RefreshToken }, Json);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            return null;

        response.EnsureSuccessStatusCode();
        return ToUser((await response.Content.ReadFromJsonAsync<SessionReply>(Json))!);
    }

    public async Task<SkinTexture?> GetTexturesByName(string userName)
    {
        using var response = await _http.GetAsync($"api/v1/textures/{Uri.EscapeDataString(userName)}");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();
        var texture = await response.Content.ReadFromJsonAsync<TextureReply>(Json);
        return string.IsNullOrEmpty(texture?.SkinUrl) ? null : new SkinTexture { FullSkinUrl = texture.SkinUrl };
    }

    public async Task<IReadOnlyList<ProfileReadDto>> GetProfiles(ILauncherUser user) =>
        await GetAuthorized<List<ProfileReadDto>>("api/v1/profiles", user);

    public async Task<IReadOnlyList<NewsView>> GetNews() =>
        await _http.GetFromJsonAsync<List<NewsView>>("api/v1/news", Json) ?? [];

    public string GetProfileDirectory(string profileName) =>
        Path.Combine(InstallationDirectory, "clients", profileName);

    public async Task<int> DownloadFiles(string profileName, ILauncherUser user,
        IProgress<DownloadProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var files = await GetAuthorized<List<ProfileFileDto>>($"{ProfileUrl(profileName)}/files", user, cancellationToken);
        // Optional mods set aside by the user stay off: Play must not bring them back.
        var modPaths = (await GetOptionalMods(profileName, user)).Select(m => m.Path).ToHashSet();

        var missing = new List<(ProfileFileDto File, string FullPath)>();
        foreach (var file in files)
        {
            var fullPath = LocalPath(profileName, file.Path);
            if (modPaths.Contains(file.Path) && File.Exists(fullPath + ".disabled"))
                continue;
            if (!await IsInPlace(fullPath, file, cancellationToken))
                missing.Add((file, fullPath));
        }

        var totalBytes = missing.Sum(f => f.File.Size);
        long doneBytes = 0;
        var clock = Stopwatch.StartNew();
        var lastReport = TimeSpan.Zero;
        void Report(int left) => progress?.Report(new DownloadProgress
        {
            FilesLeft = left,
            FilesTotal = missing.Count,
            Percentage = totalBytes == 0 ? 100 : Math.Min(100, doneBytes * 100.0 / totalBytes),
            BytesPerSecond = (long)(doneBytes / Math.Max(clock.Elapsed.TotalSeconds, 0.001)),
        });

        Report(missing.Count);
        for (var i = 0; i < missing.Count; i++)
        {
            var (file, fullPath) = missing[i];
            await DownloadFile(profileName, file, fullPath, user, read =>
            {
                doneBytes += read;
                // Throttled, so a big file doesn't flood the UI with reports.
                if (clock.Elapsed - lastReport < TimeSpan.FromMilliseconds(100))
                    return;
                lastReport = clock.Elapsed;
                Report(missing.Count - i);
            }, cancellationToken);
            Report(missing.Count - i - 1);
        }

        return missing.Count;
    }

    public Task<Process> StartGame(ProfileReadDto profile, ILauncherUser user, int memoryMb)
    {
        var gameDir = GetProfileDirectory(profile.Name);
        var script = Path.Combine(gameDir, "game.sh");
        if (!File.Exists(script))
            throw new FileNotFoundException("Файлы игры не найдены, обновите клиент", script);

        var info = new ProcessStartInfo("/bin/sh")
        {
            WorkingDirectory = gameDir,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(script);
        info.ArgumentList.Add("--username");
        info.ArgumentList.Add(user.Name);
        info.ArgumentList.Add("--uuid");
        info.ArgumentList.Add(user.Uuid);
        if (!string.IsNullOrEmpty(user.AccessToken))
        {
            info.ArgumentList.Add("--accessToken");
            info.ArgumentList.Add(user.AccessToken);
        }

        info.ArgumentList.Add("--memory");
        info.ArgumentList.Add(memoryMb.ToString());
        info.ArgumentList.Add("--gameDir");
        info.ArgumentList.Add(gameDir);

        var process = Process.Start(info) ?? throw new InvalidOperationException("Не удалось запустить игру");
        // Read in the background, so a full pipe never stalls the game; callers may still listen to the events.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return Task.FromResult(process);
    }

    public async Task<IReadOnlyList<OptionalModDto>> GetOptionalMods(string profileName, ILauncherUser user) =>
        await GetAuthorized<List<OptionalModDto>>($"{ProfileUrl(profileName)}/mods", user);

    public bool IsModEnabled(string profileName, OptionalModDto mod) =>
        !File.Exists(LocalPath(profileName, mod.Path) + ".disabled");

    public async Task SetModEnabled(string profileName, OptionalModDto mod, bool enabled, ILauncherUser user)
    {
        var path = LocalPath(profileName, mod.Path);
        var aside = path + ".disabled";

        if (enabled)
        {
            if (File.Exists(aside))
                File.Move(aside, path, overwrite: true);
            else if (!File.Exists(path))
                await DownloadMod(profileName, mod, path, user);
            return;
        }

        if (File.Exists(aside))
        {
            // Already off; a copy that came back meanwhile is dropped so only the set-aside one stays.
            if (File.Exists(path))
                File.Delete(path);
            return;
        }

        if (!File.Exists(path))
            await DownloadMod(profileName, mod, path, user);
        File.Move(path, aside);
    }

    private async Task DownloadMod(string profileName, OptionalModDto mod, string path, ILauncherUser user)
    {
        var files = await GetAuthorized<List<ProfileFileDto>>($"{ProfileUrl(profileName)}/files", user);
        var file = files.FirstOrDefault(f => f.Path == mod.Path)
                   ?? throw new FileNotFoundException("Сервер не отдаёт файл мода", mod.Path);
        await DownloadFile(profileName, file, path, user, _ => { }, CancellationToken.None);
    }

    private async Task DownloadFile(string profileName, ProfileFileDto file, string fullPath, ILauncherUser user,
        Action<int> onRead, CancellationToken cancellationToken)
    {
        var url = $"{ProfileUrl(profileName)}/files/{string.Join('/', file.Path.Split('/').Select(Uri.EscapeDataString))}";
        using var request = Authorized(HttpMethod.Get, url, user);
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        ThrowIfRefused(response);
        response.EnsureSuccessStatusCode();

        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var target = File.Create(fullPath);
        var buffer = new byte[81920];
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            onRead(read);
        }
    }

    private static async Task<bool> IsInPlace(string fullPath, ProfileFileDto file, CancellationToken cancellationToken)
    {
        var info = new FileInfo(fullPath);
        if (!info.Exists || info.Length != file.Size)
            return false;

        await using var stream = info.OpenRead();
        var hash = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, cancellationToken));
        return string.Equals(hash, file.Hash, StringComparison.OrdinalIgnoreCase);
    }

    private string LocalPath(string profileName, string relativePath) =>
        Path.Combine(GetProfileDirectory(profileName), relativePath);

    private async Task<T> GetAuthorized<T>(string url, ILauncherUser user, CancellationToken cancellationToken = default)
        where T : new()
    {
        using var request = Authorized(HttpMethod.Get, url, user);
        using var response = await _http.SendAsync(request, cancellationToken);
        ThrowIfRefused(response);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken) ?? new T();
    }

    private static HttpRequestMessage Authorized(HttpMethod method, string url, ILauncherUser user)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", user.AccessToken);
        return request;
    }

    private static void ThrowIfRefused(HttpResponseMessage response)
    {
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new UnauthorizedAccessException("Сессия истекла, войдите снова");
    }

    private static string ProfileUrl(string profileName) => $"api/v1/profiles/{Uri.EscapeDataString(profileName)}";

    // Relative paths resolve under the host only when its address ends with '/'.
    private static Uri BaseUri(string host) => new(host.TrimEnd('/') + "/");

    private static async Task<ErrorReply?> ReadError(HttpResponseMessage response)
    {
        try
        {
            return await response.Content.ReadFromJsonAsync<ErrorReply>(Json);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            return null;
        }
    }

    private static AuthLauncherUser ToUser(SessionReply s) => new()
    {
        Name = s.User.Name,
        Uuid = s.User.Uuid,
        AccessToken = s.AccessToken,
        RefreshToken = s.RefreshToken,
        ExpiredDate = s.ExpiresAt.ToUniversalTime(),
        RefreshTokenExpiredDate = s.RefreshExpiresAt.ToUniversalTime(),
        TextureUrl = s.User.SkinUrl,
        IsAuth = true,
        Has2Fa = s.User.Has2fa,
    };

    private sealed record SessionReply(string AccessToken, string RefreshToken, DateTime ExpiresAt,
        DateTime RefreshExpiresAt, UserReply User);

    private sealed record UserReply(string Name, string Uuid, string? SkinUrl, bool Has2fa);

    private sealed record TextureReply(string? SkinUrl);

    private sealed record ErrorReply(string? Message, bool Requires2fa);
}
