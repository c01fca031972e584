namespace Gml.Launcher.Core;

/// <summary>
/// Общее состояние лаунчера.
/// </summary>
public static class GlobalVariables
{
    /// <summary>The server did not answer the last check.</summary>
    public static bool BackendInactive { get; set; }
}
