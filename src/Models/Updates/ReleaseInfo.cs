using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Updates;

/// <summary>
/// The newest desktop release, as the Portal's release feed
/// (<c>GET /api/portal/desktop/release/latest</c>) describes it.
/// </summary>
public sealed class ReleaseInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>Where the installer is downloaded from, relative to the Portal's address.</summary>
    [JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; set; } = string.Empty;
}

/// <summary>The outcome of an update check.</summary>
public sealed class UpdateCheckResult
{
    /// <summary>True when the feed's release is newer than the running version.</summary>
    public bool UpdateAvailable { get; init; }

    public ReleaseInfo? Release { get; init; }
}
