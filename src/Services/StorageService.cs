/*
 * Keeps all app data in one indented JSON file in the app's data folder. Loading gives a new
 * AppData when the file is missing or holds JSON null, and saving rewrites the whole file.
 */
using System.Text.Json;
using PrireTix.Models;

namespace PrireTix.Services;

public class StorageService : IStorageService
{
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        WriteIndented = true
    };

    public string GetDatabaseFilePath() => Path.Combine(FileSystem.AppDataDirectory, "priretix.json");

    public async Task<AppData> LoadDataAsync()
    {
        var path = GetDatabaseFilePath();

        // A new install has no file yet
        if (!File.Exists(path))
            return new AppData();

        await using var stream = File.OpenRead(path);
        // Reading needs no options; indentation only matters when writing.
        return await JsonSerializer.DeserializeAsync<AppData>(stream) ?? new AppData();
    }

    public async Task SaveDataAsync(AppData data)
    {
        await using var stream = File.Create(GetDatabaseFilePath());
        await JsonSerializer.SerializeAsync(stream, data, s_jsonOptions);
    }
}
