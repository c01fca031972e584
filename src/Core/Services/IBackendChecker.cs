using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Проверка доступности сервера лаунчера.
/// </summary>
public interface IBackendChecker
{
    bool IsOffline { get; }

    Task UpdateBackendStatus();

    Task<bool> BackendIsActive();
}
