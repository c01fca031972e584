// Stand-in for Gml.Client: what the launcher calls on the client library; GmlClientManager does it over HTTP.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Gml.Client.Models;
using Gml.Web.Api.Dto.Web;

namespace Gml.Client.Interfaces;

public interface IGmlClientManager
{
    /// <summary>Address of the launcher's server.</summary>
    Uri HostUri { get; }

    /// <summary>Folder that holds every profile's client files.</summary>
    string InstallationDirectory { get; set; }

    /// <summary>Signs in; a refusal comes back as a result, an unreachable server as HttpRequestException.</summary>
    Task<AuthResult> Auth(string login, string password, string? twoFactorCode = null);

    /// <summary>Renews a session from its tokens: null when the server refuses them.</summary>
    Task<AuthLauncherUser?> RefreshSession(ILauncherUser user);

    Task<SkinTexture?> GetTexturesByName(string userName);

    Task<IReadOnlyList<ProfileReadDto>> GetProfiles(ILauncherUser user);

    Task<IReadOnlyList<NewsView>> GetNews();

    /// <summary>The profile's folder under InstallationDirectory.</summary>
    string GetProfileDirectory(string profileName);

    /// <summary>Downloads the profile's files that are missing or differ; returns how many it downloaded.</summary>
    Task<int> DownloadFiles(string profileName, ILauncherUser user, IProgress<DownloadProgress>? progress = null,
        CancellationToken cancellationToken = default);

    /// <summary>Starts the profile's game with the user's session and the memory in MB.</summary>
    Task<Process> StartGame(ProfileReadDto profile, ILauncherUser user, int memoryMb);

    Task<IReadOnlyList<OptionalModDto>> GetOptionalMods(string profileName, ILauncherUser user);

    bool IsModEnabled(string profileName, OptionalModDto mod);

    /// <summary>Sets a mod's file aside or puts it back, downloading it when it is not on the disk.</summary>
    Task SetModEnabled(string profileName, OptionalModDto mod, bool enabled, ILauncherUser user);
}
