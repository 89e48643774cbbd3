/*
 * Transcribes WAV bytes to text, reporting segments by callback; EnsureModelAsync prepares the
 * model, reporting bytes.
 */
namespace RenraTor.Desktop.Services;

public interface ILocalTranscriber
{
    bool IsModelReady { get; }
    Task EnsureModelAsync(IProgress<long> bytesDownloaded, CancellationToken ct = default);
    Task<string> TranscribeAsync(byte[] wav, Action<string> onSegment, CancellationToken ct = default);
}
