// Stand-in for Gml.Client: the data the client library hands to the launcher.
using System.Collections.Generic;

namespace Gml.Client.Models;

public class AuthResult
{
    public bool IsSuccess { get; set; }
    public AuthLauncherUser? User { get; set; }
    public string? Message { get; set; }
    public bool Requires2Fa { get; set; }
}

public class SkinTexture
{
    public string FullSkinUrl { get; set; } = string.Empty;
}

public class ServerReadDto
{
    public string Name { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public int Online { get; set; }
    public int MaxOnline { get; set; }
}

public class ProfileReadDto
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IconBase64 { get; set; } = string.Empty;
    public string Background { get; set; } = string.Empty;
    public string GameVersion { get; set; } = string.Empty;
    public string LaunchVersion { get; set; } = string.Empty;
    public List<ServerReadDto> Servers { get; set; } = [];
    public bool HasMods { get; set; }
}

public class ProfileFileDto
{
    /// <summary>Path inside the profile's folder, with '/' between parts.</summary>
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    /// <summary>SHA-256 of the file, lower-case hex.</summary>
    public string Hash { get; set; } = string.Empty;
}

public class DownloadProgress
{
    public int FilesLeft { get; set; }
    public int FilesTotal { get; set; }
    public double Percentage { get; set; }
    public long BytesPerSecond { get; set; }
}

public class OptionalModDto
{
    public string Name { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>The mod's file among the profile's files, e.g. "mods/name.jar".</summary>
    public string Path { get; set; } = string.Empty;
}
