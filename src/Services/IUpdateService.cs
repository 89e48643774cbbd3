/*
 * Reports the current version, checks for releases, and downloads and installs one with progress.
 */
using RenraTor.Desktop.Models.Updates;

namespace RenraTor.Desktop.Services;

public interface IUpdateService
{
    string CurrentVersion { get; }
    Task<UpdateCheckResult> CheckAsync(CancellationToken ct = default);
    Task<bool> DownloadAndInstallAsync(ReleaseInfo release, IProgress<double> progress, CancellationToken ct = default);
}
