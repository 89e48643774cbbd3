using System.Runtime.Versioning;
using NAudio.Wave;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Records the microphone alone as 16 kHz 16-bit mono PCM through NAudio's WaveIn, for the Settings
/// page's microphone test. Windows only, like <see cref="MeetingCapture"/>.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class MicCapture : IDisposable
{
    private const int SampleRate = 16000;
    private readonly object _gate = new();
    private WaveInEvent? _mic;
    private MemoryStream? _pcm;

    [SupportedOSPlatformGuard("windows")]
    public static bool IsSupported => OperatingSystem.IsWindows();

    /// <summary>The product name of the device being (or last) recorded.</summary>
    public string DeviceName { get; private set; } = "(no microphone)";

    /// <summary>The loudest sample of the last recording, 0…32767.</summary>
    public int LastPeakSample { get; private set; }

    public int LastPcmByteCount { get; private set; }

    /// <summary>Microphone devices, keyed by their WaveIn device number.</summary>
    public static IEnumerable<(int Number, string Name)> EnumerateInputDevices() => MeetingCapture.EnumerateInputDevices();

    public void Start(int deviceNumber = -1)
    {
        if (_mic is not null) return;

        // A device saved from an earlier session may be gone — fall back to the default.
        if (deviceNumber >= WaveInEvent.DeviceCount) deviceNumber = -1;
        DeviceName = WaveInEvent.DeviceCount == 0
            ? "(no microphone)"
            : WaveInEvent.GetCapabilities(Math.Max(0, deviceNumber)).ProductName;

        _pcm = new MemoryStream();
        _mic = new WaveInEvent
        {
            DeviceNumber = deviceNumber,
            WaveFormat = new WaveFormat(SampleRate, 16, 1),
            BufferMilliseconds = 50,
        };
        // DataAvailable fires on a capture thread, hence the lock.
        _mic.DataAvailable += (_, e) => { lock (_gate) _pcm?.Write(e.Buffer, 0, e.BytesRecorded); };
        _mic.StartRecording();
    }

    /// <summary>Stops recording and returns the PCM, or null if nothing was captured.</summary>
    public byte[]? Stop()
    {
        if (_mic is null) return null;
        try { _mic.StopRecording(); } catch { }

        byte[] pcm;
        lock (_gate)
        {
            pcm = _pcm?.ToArray() ?? [];
        }
        Dispose();

        LastPcmByteCount = pcm.Length;
        LastPeakSample = 0;
        for (int i = 0; i + 1 < pcm.Length; i += 2)
        {
            LastPeakSample = Math.Max(LastPeakSample, Math.Abs((int)(short)(pcm[i] | (pcm[i + 1] << 8))));
        }
        return pcm.Length == 0 ? null : pcm;
    }

    public void Dispose()
    {
        _mic?.Dispose();
        _mic = null;
        lock (_gate)
        {
            _pcm?.Dispose();
            _pcm = null;
        }
    }
}
