// Stand-in for Gml.Client: a launcher account with its session tokens, as stored and sent.
using System;
using Gml.Client.Interfaces;

namespace Gml.Client.Models;

public class AuthLauncherUser : ILauncherUser
{
    public string Name { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public string Uuid { get; set; } = string.Empty;
    public DateTime ExpiredDate { get; set; }
    public DateTime RefreshTokenExpiredDate { get; set; }
    public string? TextureUrl { get; set; }
    public bool IsAuth { get; set; }
    public bool Has2Fa { get; set; }

    /// <summary>The refresh token is still there and not past its date, so the server may renew the session.</summary>
    public bool CanRestoreSession => !string.IsNullOrEmpty(RefreshToken) && RefreshTokenExpiredDate > DateTime.UtcNow;
}
