/*
 * Compares the Portal's latest desktop release with this assembly's version. On request it streams
 * that release's installer into the temp folder and opens it through the shell. Both calls use the
 * Portal client's HttpClient, so feed and download paths are resolved against its base address.
 * DownloadAndInstallAsync takes the ReleaseInfo that CheckAsync returned.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http.Json;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Updates;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Updates from the Portal's release feed: compares the feed's version with this assembly's,
/// downloads the installer to the temp folder with progress, then opens it.
/// </summary>
public sealed class UpdateService : IUpdateService
{
    private readonly HttpClient _http;

    public UpdateService(PortalApiClient api) => _http = api.Http;

    public string CurrentVersion { get; } =
        (typeof(UpdateService).Assembly.GetName().Version ?? new Version(0, 0, 0)).ToString(3);

    public async Task<UpdateCheckResult> CheckAsync(CancellationToken ct = default)
    {
        var release = await _http.GetFromJsonAsync<ReleaseInfo>("api/portal/desktop/release/latest", ct).ConfigureAwait(false);
        // A null feed or a version string that doesn't parse counts as no update, so the result
        // reports false rather than throwing.
        var newer = release is not null && Version.TryParse(release.Version, out var version)
                    && version > Version.Parse(CurrentVersion);
        return new UpdateCheckResult { UpdateAvailable = newer, Release = release };
    }

    public async Task<bool> DownloadAndInstallAsync(ReleaseInfo release, IProgress<double> progress, CancellationToken ct = default)
    {
        // Trimming the leading '/' keeps the URL relative to the base address's path.
        // ResponseHeadersRead lets the body be read as a stream instead of being buffered whole.
        using var response = await _http.GetAsync(release.DownloadUrl.TrimStart('/'), HttpCompletionOption.ResponseHeadersRead, ct)
            .ConfigureAwait(false);
        // A non-success status returns false before any file is created.
        if (!response.IsSuccessStatusCode) return false;

        // The temp file is named after the last segment of the request URI's path, and File.Create
        // replaces a file already there.
        var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(response.RequestMessage!.RequestUri!.LocalPath));
        var total = response.Content.Headers.ContentLength;
        await using (var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
        await using (var target = File.Create(path))
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                done += read;
                // Progress is a percentage, for example 40960 of 163840 bytes reports 25. Without
                // a Content-Length no progress is reported.
                if (total > 0) progress.Report(done * 100.0 / total.Value);
            }
        }

        // The installer takes over from here; a machine with nothing to open it counts as not installed.
        try
        {
            // UseShellExecute opens the file with whatever program the system associates with it.
            // A null process also counts as not installed.
            return Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }) is not null;
        }
        catch (Win32Exception)
        {
            return false;
        }
    }
}
