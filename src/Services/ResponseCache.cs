/*
 * Stores lists as JSON files in the cache folder, one file per key, and reads them back for
 * offline use. The key becomes a file name through PathFor. A missing or unparseable file reads as
 * null, so callers treat it as nothing cached.
 */
using System.Text.Json;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Lists last fetched from the Portal, one JSON file per cache key, for offline use.
/// </summary>
public sealed class ResponseCache
{
    private readonly string _folder;

    public ResponseCache() : this(Path.Combine(AppSettings.AppDataFolder, "cache")) { }

    public ResponseCache(string folder) => _folder = folder;

    public async Task<List<T>?> GetListAsync<T>(string key, CancellationToken ct)
    {
        var path = PathFor(key);
        if (!File.Exists(path)) return null;
        // The file is opened outside the try, so I/O errors reach the caller; only bad JSON
        // becomes null.
        await using var stream = File.OpenRead(path);
        try { return await JsonSerializer.DeserializeAsync<List<T>>(stream, cancellationToken: ct).ConfigureAwait(false); }
        catch (JsonException) { return null; }
    }

    public async Task SetListAsync<T>(string key, List<T> items, CancellationToken ct)
    {
        Directory.CreateDirectory(_folder);
        // File.Create truncates any earlier file for the key, so each write replaces the whole
        // list.
        await using var stream = File.Create(PathFor(key));
        await JsonSerializer.SerializeAsync(stream, items, cancellationToken: ct).ConfigureAwait(false);
    }

    private string PathFor(string key)
    {
        // Any character other than a letter, digit or '-' becomes '_', for example "tasks:42/open"
        // becomes "tasks_42_open.json". Keys that differ only in such characters share one file.
        var name = string.Concat(key.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_'));
        return Path.Combine(_folder, name + ".json");
    }
}
