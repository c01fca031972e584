using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Хранилище лаунчера в JSON-файле на диске: ключ — значение.
/// </summary>
public class StorageService(string? filePath = null) : IStorageService
{
    // DoNotVerify: on a new system the folder does not exist yet, and the path must not come back empty.
    private readonly string _filePath = filePath ?? Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "LorlevoLauncher", "storage.json");

    // One gate per service: a read never meets a half-written file, and writes never interleave.
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task<T?> GetAsync<T>(string key)
    {
        await _gate.WaitAsync();
        try
        {
            var values = await ReadAsync();
            return values.TryGetPropertyValue(key, out var node) && node is not null ? node.Deserialize<T>() : default;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SetAsync<T>(string key, T value)
    {
        await _gate.WaitAsync();
        try
        {
            var values = await ReadAsync();
            values[key] = JsonSerializer.SerializeToNode(value);
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            await File.WriteAllTextAsync(_filePath, values.ToJsonString());
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<JsonObject> ReadAsync()
    {
        if (!File.Exists(_filePath))
            return new JsonObject();

        return JsonNode.Parse(await File.ReadAllTextAsync(_filePath)) as JsonObject ?? new JsonObject();
    }
}
