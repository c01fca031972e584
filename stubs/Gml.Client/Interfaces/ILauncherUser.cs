// Stand-in for Gml.Client: the signed-in launcher account as the launcher reads it.
using System;

namespace Gml.Client.Interfaces;

public interface ILauncherUser
{
    string Name { get; }
    string AccessToken { get; }
    string RefreshToken { get; }
    string Uuid { get; }
    DateTime ExpiredDate { get; }
    DateTime RefreshTokenExpiredDate { get; }
    string? TextureUrl { get; }
    bool IsAuth { get; }
    bool Has2Fa { get; }
}
