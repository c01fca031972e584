// Stand-in for the launcher's backend and the site's account API: answers from data.json, tokens live in memory only.
using System.Security.Cryptography;
using System.Text.Json;

StandIn.Build(args).Run();

public static class StandIn
{
    private static readonly TimeSpan AccessLifetime = TimeSpan.FromHours(1);
    private static readonly TimeSpan RefreshLifetime = TimeSpan.FromDays(30);

    /// <summary>Sets the app up without running it, so tests can start it in-process.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var baseDir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location) ?? AppContext.BaseDirectory;
        var dataPath = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(baseDir, "data.json"));
        var store = new Store(dataPath);

        var app = builder.Build();
        MapLauncher(app, store);
        MapSite(app, store);
        return app;
    }

    private static void MapLauncher(WebApplication app, Store store)
    {
        app.MapGet("/api/v1/check", () => Results.Ok(new { status = "ok" }));

        app.MapPost("/api/v1/auth/signin", (SignInRequest req, HttpContext ctx) =>
        {
            var user = store.Data.Users.FirstOrDefault(u =>
                string.Equals(u.Name, req.Login, StringComparison.OrdinalIgnoreCase) && u.Password == req.Password);
            if (user is null)
                return Results.Json(new { message = "Неверный логин или пароль" }, statusCode: 401);
            if (!string.IsNullOrEmpty(user.TwoFactorCode))
            {
                if (string.IsNullOrWhiteSpace(req.TwoFactorCode))
                    return Results.Json(new { message = "Введите код двухфакторной аутентификации", requires2fa = true }, statusCode: 401);
                if (req.TwoFactorCode.Trim() != user.TwoFactorCode)
                    return Results.Json(new { message = "Неверный код", requires2fa = true }, statusCode: 401);
            }

            return Results.Ok(SessionView(store.NewSession(user), ctx, store));
        });

        app.MapPost("/api/v1/auth/refresh", (RefreshRequest req, HttpContext ctx) =>
        {
            var session = store.Renew(req.AccessToken, req.RefreshToken);
            return session is null
                ? Results.Json(new { message = "Сессия истекла, войдите снова" }, statusCode: 401)
                : Results.Ok(SessionView(session, ctx, store));
        });

        app.MapGet("/api/v1/textures/{name}", (string name, HttpContext ctx) =>
        {
            var user = store.FindUser(name);
            return user is { Skin: true }
                ? Results.Ok(new { skinUrl = SkinUrl(ctx, user) })
                : Results.NotFound();
        });

        app.MapGet("/api/v1/skins/{name}.png", (string name) =>
            store.FindUser(name) is { Skin: true }
                ? Results.File(Path.Combine(store.FilesDir, "skins", "skin.png"), "image/png")
                : Results.NotFound());

        app.MapGet("/images/{file}", (string file) =>
            store.Data.Profiles.Any(p => p.Background == file)
                ? Results.File(Path.Combine(store.FilesDir, "images", file), "image/png")
                : Results.NotFound());

        app.MapGet("/api/v1/news", () => Results.Ok(store.Data.News));

        app.MapGet("/api/v1/profiles", (HttpContext ctx) =>
        {
            if (store.Authorized(ctx) is null)
                return Results.Unauthorized();
            var origin = Origin(ctx);
            return Results.Ok(store.Data.Profiles.Select(p => new
            {
                p.Name,
                p.Description,
                IconBase64 = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(store.FilesDir, p.Icon))),
                Background = $"{origin}/images/{Uri.EscapeDataString(p.Background)}",
                p.GameVersion,
                p.LaunchVersion,
                p.Servers,
                HasMods = p.Mods.Count > 0,
            }));
        });

        app.MapGet("/api/v1/profiles/{name}/files", (string name, HttpContext ctx) =>
        {
            if (store.Authorized(ctx) is null)
                return Results.Unauthorized();
            return store.Files.TryGetValue(name, out var files) ? Results.Ok(files.Values) : Results.NotFound();
        });

        app.MapGet("/api/v1/profiles/{name}/files/{**path}", (string name, string path, HttpContext ctx) =>
        {
            if (store.Authorized(ctx) is null)
                return Results.Unauthorized();
            // Only paths from the list are served, so nothing outside the profile's folder can be asked for.
            if (!store.Files.TryGetValue(name, out var files) || !files.ContainsKey(path))
                return Results.NotFound();
            return Results.File(Path.Combine(store.FilesDir, "clients", name, path), "application/octet-stream");
        });

        app.MapGet("/api/v1/profiles/{name}/mods", (string name, HttpContext ctx) =>
        {
            if (store.Authorized(ctx) is null)
                return Results.Unauthorized();
            var profile = store.Data.Profiles.FirstOrDefault(p => p.Name == name);
            return profile is null ? Results.NotFound() : Results.Ok(profile.Mods);
        });
    }

    private static void MapSite(WebApplication app, Store store)
    {
        app.MapPost("/site/api/auth/login", (SiteLoginRequest req) =>
        {
            var login = req.Login?.Trim();
            var account = store.Data.SiteAccounts.FirstOrDefault(a =>
                (string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase)
                 || string.Equals(a.Email, login, StringComparison.OrdinalIgnoreCase))
                && a.Password == req.Password);
            if (account is null)
                return Results.Json(new { error = "Неверный логин или пароль" }, statusCode: 401);
            if (!string.IsNullOrEmpty(account.TwoFactorCode))
            {
                if (string.IsNullOrWhiteSpace(req.Code))
                    return Results.Json(new { error = "Введите код двухфакторной аутентификации", requires2fa = true }, statusCode: 401);
                if (req.Code.Trim() != account.TwoFactorCode)
                    return Results.Json(new { error = "Неверный код", requires2fa = true }, statusCode: 401);
            }

            var token = NewToken();
            store.SiteTokens[token] = account.Id;
            return Results.Ok(new { token, user = AccountView(account) });
        });

        app.MapGet("/site/api/auth/verify", (HttpContext ctx) =>
        {
            var token = Bearer(ctx);
            var account = token is not null && store.SiteTokens.TryGetValue(token, out var id)
                ? store.Data.SiteAccounts.FirstOrDefault(a => a.Id == id)
                : null;
            return account is null
                ? Results.Json(new { reason = "invalid_token", error = "Сессия истекла, войдите снова" }, statusCode: 401)
                : Results.Ok(new { token, user = AccountView(account) });
        });

        app.MapPost("/site/api/auth/logout", (HttpContext ctx) =>
        {
            if (Bearer(ctx) is { } token)
                store.SiteTokens.TryRemove(token, out _);
            return Results.NoContent();
        });
    }

    private static object SessionView(Session s, HttpContext ctx, Store store) => new
    {
        s.AccessToken,
        s.RefreshToken,
        ExpiresAt = s.AccessExpires,
        RefreshExpiresAt = s.RefreshExpires,
        User = new
        {
            s.User.Name,
            s.User.Uuid,
            SkinUrl = s.User.Skin ? SkinUrl(ctx, s.User) : null,
            Has2fa = !string.IsNullOrEmpty(s.User.TwoFactorCode),
        },
    };

    private static object AccountView(SiteAccount a) => new
    {
        a.Id, a.Login, a.Email, a.EmailVerified, a.Money, a.Role, a.CreatedAt, a.Banned,
    };

    private static string Origin(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    private static string SkinUrl(HttpContext ctx, UserData user) =>
        $"{Origin(ctx)}/api/v1/skins/{Uri.EscapeDataString(user.Name)}.png";

    internal static string? Bearer(HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
    }

    internal static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));

    /// <summary>The data from data.json, the file lists computed from files/, and the sessions in memory.</summary>
    private sealed class Store
    {
        private readonly object _lock = new();
        private readonly Dictionary<string, Session> _byAccess = new();
        private readonly Dictionary<string, Session> _byRefresh = new();

        public Data Data { get; }
        public string FilesDir { get; }
        /// <summary>Per profile: path -> file entry, hashed once at start-up.</summary>
        public Dictionary<string, SortedDictionary<string, FileEntry>> Files { get; } = new();
        public System.Collections.Concurrent.ConcurrentDictionary<string, int> SiteTokens { get; } = new();

        public Store(string dataPath)
        {
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
            Data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), options)
                   ?? throw new InvalidDataException($"Empty data file: {dataPath}");
            FilesDir = Path.Combine(Path.GetDirectoryName(dataPath)!, "files");

            foreach (var profile in Data.Profiles)
            {
                var root = Path.Combine(FilesDir, "clients", profile.Name);
                var files = new SortedDictionary<string, FileEntry>(StringComparer.Ordinal);
                foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    var path = Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/');
                    using var stream = File.OpenRead(file);
                    files[path] = new FileEntry(path, stream.Length, Convert.ToHexStringLower(SHA256.HashData(stream)));
                }

                Files[profile.Name] = files;
            }
        }

        public UserData? FindUser(string name) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        public Session NewSession(UserData user)
        {
            var now = DateTime.UtcNow;
            var session = new Session(user, NewToken(), now + AccessLifetime, NewToken(), now + RefreshLifetime);
            lock (_lock)
            {
                _byAccess[session.AccessToken] = session;
                _byRefresh[session.RefreshToken] = session;
            }

            return session;
        }

        /// <summary>Swaps a live session for a new one; the old tokens stop working.</summary>
        public Session? Renew(string? accessToken, string? refreshToken)
        {
            Session? old;
            lock (_lock)
            {
                if (refreshToken is null || !_byRefresh.TryGetValue(refreshToken, out old)
                    || old.AccessToken != accessToken || old.RefreshExpires <= DateTime.UtcNow)
                    return null;
                _byRefresh.Remove(old.RefreshToken);
                _byAccess.Remove(old.AccessToken);
            }

            return NewSession(old.User);
        }

        /// <summary>The user behind a live Bearer access token, or null.</summary>
        public UserData? Authorized(HttpContext ctx)
        {
            var token = Bearer(ctx);
            lock (_lock)
                return token is not null && _byAccess.TryGetValue(token, out var s) && s.AccessExpires > DateTime.UtcNow
                    ? s.User
                    : null;
        }
    }

    private sealed record Session(UserData User, string AccessToken, DateTime AccessExpires, string RefreshToken, DateTime RefreshExpires);

    private sealed record FileEntry(string Path, long Size, string Hash);

    private sealed record SignInRequest(string? Login, string? Password, string? TwoFactorCode);

    private sealed record RefreshRequest(string? AccessToken, string? RefreshToken);

    private sealed record SiteLoginRequest(string? Login, string? Password, string? Code);

    private sealed class Data
    {
        public List<UserData> Users { get; set; } = [];
        public List<ProfileData> Profiles { get; set; } = [];
        public List<NewsData> News { get; set; } = [];
        public List<SiteAccount> SiteAccounts { get; set; } = [];
    }

    private sealed class UserData
    {
        public string Name { get; set; } = "";
        public string Password { get; set; } = "";
        public string Uuid { get; set; } = "";
        public bool Skin { get; set; }
        public string? TwoFactorCode { get; set; }
    }

    private sealed class ProfileData
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>PNG under files/, sent as base64.</summary>
        public string Icon { get; set; } = "";
        /// <summary>File name under files/images/, sent as a URL on this server.</summary>
        public string Background { get; set; } = "";
        public string GameVersion { get; set; } = "";
        public string LaunchVersion { get; set; } = "";
        public List<ServerData> Servers { get; set; } = [];
        public List<ModData> Mods { get; set; } = [];
    }

    private sealed record ServerData(string Name, string Address, int Online, int MaxOnline);

    private sealed record ModData(string Name, string Title, string Description, string Path);

    private sealed record NewsData(string Title, string Content, DateTime Date, string Url);

    private sealed record RoleData(string Name, string Color);

    private sealed class SiteAccount
    {
        public int Id { get; set; }
        public string Login { get; set; } = "";
        public string Email { get; set; } = "";
        public string Password { get; set; } = "";
        public string? TwoFactorCode { get; set; }
        public decimal Money { get; set; }
        public RoleData? Role { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public bool EmailVerified { get; set; }
        public bool Banned { get; set; }
    }
}
