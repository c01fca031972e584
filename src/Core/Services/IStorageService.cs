using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Локальное хранилище настроек и сессий лаунчера.
/// </summary>
public interface IStorageService
{
    Task<T?> GetAsync<T>(string key);

    Task SetAsync<T>(string key, T value);
}
