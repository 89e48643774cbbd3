using System.Text.Json;
using RenraTor.Desktop.Data;

namespace RenraTor.Desktop.Services;

/// <summary>
/// User settings, kept as JSON beside the local database. Each setter writes the file.
/// </summary>
public sealed class AppSettings
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _path;
    private Values _values;

    public AppSettings() : this(Path.Combine(AppDataFolder, "settings.json")) { }

    public AppSettings(string path)
    {
        _path = path;
        try { _values = File.Exists(path) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(path)) ?? new() : new(); }
        catch (JsonException) { _values = new(); }
    }

    /// <summary>The folder that holds the database, the settings, the session and the cache.</summary>
    public static string AppDataFolder => Path.GetDirectoryName(DbInitializer.DatabasePath())!;

    /// <summary>The Portal's address; the RENRATOR_PORTAL_URL environment variable overrides it.</summary>
    public string PortalBaseUrl
    {
        get => Environment.GetEnvironmentVariable("RENRATOR_PORTAL_URL") is { Length: > 0 } env ? env : _values.PortalBaseUrl;
        set { _values.PortalBaseUrl = value; Save(); }
    }

    public bool EnableOfflineHybridMode
    {
        get => _values.EnableOfflineHybridMode;
        set { _values.EnableOfflineHybridMode = value; Save(); }
    }

    public int PreferredMicDeviceNumber
    {
        get => _values.PreferredMicDeviceNumber;
        set { _values.PreferredMicDeviceNumber = value; Save(); }
    }

    private void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(_values, JsonOptions));
    }

    private sealed class Values
    {
        public string PortalBaseUrl { get; set; } = "http://localhost:5080";
        public bool EnableOfflineHybridMode { get; set; }
        public int PreferredMicDeviceNumber { get; set; }
    }
}
