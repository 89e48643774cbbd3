/*
 * Keeps a StoredSession as JSON at one file path, session.json in AppSettings.AppDataFolder by
 * default. The second constructor takes any other path. Both load methods return an empty session
 * when the file is missing or is not valid JSON. Saving creates the folder and overwrites the
 * file, and clearing deletes it.
 */
using System.Text.Json;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.Auth;

/// <summary>
/// Keeps the session in session.json in the app-data folder.
/// </summary>
public sealed class TokenStore : ITokenStore
{
    private readonly string _path;

    public TokenStore() : this(Path.Combine(AppSettings.AppDataFolder, "session.json")) { }

    public TokenStore(string path) => _path = path;

    public async Task<StoredSession> LoadAsync(CancellationToken ct = default)
    {
        if (!File.Exists(_path)) return new StoredSession();
        await using var stream = File.OpenRead(_path);
        try { return await JsonSerializer.DeserializeAsync<StoredSession>(stream, cancellationToken: ct).ConfigureAwait(false) ?? new StoredSession(); }
        catch (JsonException) { return new StoredSession(); }
    }

    public StoredSession LoadSync()
    {
        if (!File.Exists(_path)) return new StoredSession();
        try { return JsonSerializer.Deserialize<StoredSession>(File.ReadAllText(_path)) ?? new StoredSession(); }
        catch (JsonException) { return new StoredSession(); }
    }

    public async Task SaveAsync(StoredSession session, CancellationToken ct = default)
    {
        // Creating the directory first lets the first save work on a machine where the app-data
        // folder does not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await using var stream = File.Create(_path);
        await JsonSerializer.SerializeAsync(stream, session, cancellationToken: ct).ConfigureAwait(false);
    }

    public Task ClearAsync(CancellationToken ct = default)
    {
        // File.Delete does not throw when the file is already gone, so clearing twice is harmless.
        File.Delete(_path);
        return Task.CompletedTask;
    }
}
