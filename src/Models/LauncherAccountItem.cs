/*
 * Wraps a saved launcher account for display, deriving its initial, texture presence, status text
 * and action label from the user and whether it is the current account.
 */
using Gml.Client.Models;
using System;

namespace Gml.Launcher.Models;

public class LauncherAccountItem(AuthLauncherUser user, bool isCurrent)
{
    public AuthLauncherUser User { get; } = user;

    public bool IsCurrent { get; } = isCurrent;

    public bool IsExpired => !User.CanRestoreSession;

    public string Name => User.Name;

    /// <summary>
    /// Takes the first character in upper case, so "steve" gives "S"; an empty or whitespace name
    /// gives "?".
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(User.Name)
        ? "?"
        : User.Name[..1].ToUpperInvariant();

    public string TextureUrl => User.TextureUrl ?? string.Empty;

    public bool HasTexture => IsTextureUrl(TextureUrl);

    /// <summary>
    /// Being current is checked before expiry, so the current account shows the active text even if
    /// its session has expired.
    /// </summary>
    public string StatusText => IsCurrent
        ? "Активный аккаунт"
        : IsExpired
            ? "Сессия истекла — требуется пароль"
            : "Готов к быстрому входу";

    public string ActionText => IsExpired
        ? "Войти заново"
        : "Быстрый вход";

    private static bool IsTextureUrl(string textureUrl)
    {
        if (!Uri.TryCreate(textureUrl, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // Only absolute http or https URLs count as textures.
        return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
    }
}
