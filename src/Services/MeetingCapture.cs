using System.Runtime.Versioning;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Captures a meeting as one mono WAV: the microphone (you) mixed with the system
/// loopback (everyone else, as played through your speakers/headset). Loopback listens
/// to the default output endpoint, so any meeting app — Discord, Teams, Zoom, Meet —
/// is heard without joining its call.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class MeetingCapture : IDisposable
{
    /// <summary>
    /// The mic is captured directly at this rate as 16-bit mono, and loopback is resampled to it,
    /// so both streams can be mixed sample by sample.
    /// </summary>
    private const int TargetRate = 16000;
    private readonly object _gate = new();

    private WaveInEvent? _mic;
    private WasapiLoopbackCapture? _loopback;
    private MemoryStream? _micPcm;
    private MemoryStream? _loopRaw;
    private WaveFormat? _loopFormat;

    public static bool IsSupported => OperatingSystem.IsWindows();
    public bool IsRecording { get; private set; }
    public bool CapturedSystemAudio { get; private set; }
    public string SourceSummary { get; private set; } = "Not recording";

    /// <summary>Microphone devices, keyed by their WaveIn device number (-1 means the system default).</summary>
    public static IEnumerable<(int Number, string Name)> EnumerateInputDevices()
    {
        for (int i = 0; i < WaveInEvent.DeviceCount; i++)
            yield return (i, WaveInEvent.GetCapabilities(i).ProductName);
    }

    public void Start(int micDeviceNumber = -1)
    {
        if (IsRecording) return;

        _micPcm = new MemoryStream();
        _loopRaw = new MemoryStream();
        _loopFormat = null;
        CapturedSystemAudio = false;

        // A device saved from an earlier session may be gone — fall back to the default.
        if (micDeviceNumber >= WaveInEvent.DeviceCount) micDeviceNumber = -1;

        // ── Microphone ──
        _mic = new WaveInEvent
        {
            DeviceNumber = micDeviceNumber,
            WaveFormat = new WaveFormat(TargetRate, 16, 1),
            BufferMilliseconds = 50,
        };
        _mic.DataAvailable += (_, e) =>
        {
            // DataAvailable fires on a capture thread, hence the lock. The null check makes a
            // callback arriving after Stop a no-op.
            lock (_gate) _micPcm?.Write(e.Buffer, 0, e.BytesRecorded);
        };

        // For the default device (-1) the label shows device 0's name.
        string micLabel = WaveInEvent.DeviceCount == 0
            ? "(no microphone)"
            : micDeviceNumber == -1
                ? WaveInEvent.GetCapabilities(0).ProductName
                : WaveInEvent.GetCapabilities(micDeviceNumber).ProductName;

        // ── System loopback (best-effort; some machines have no render endpoint) ──
        bool loopbackOk = false;
        // If loopback cannot start, recording goes on with the mic alone and SourceSummary reports
        // it.
        try
        {
            _loopback = new WasapiLoopbackCapture();
            _loopFormat = _loopback.WaveFormat;
            _loopback.DataAvailable += (_, e) =>
            {
                lock (_gate) _loopRaw?.Write(e.Buffer, 0, e.BytesRecorded);
            };
            _loopback.StartRecording();
            loopbackOk = true;
        }
        catch
        {
            _loopback?.Dispose();
            _loopback = null;
            _loopFormat = null;
        }

        // The mic starts after loopback, so a loopback failure is settled before the mic begins
        // capturing. If the mic can't start, the running loopback is released too.
        try { _mic.StartRecording(); }
        catch { Dispose(); throw; }
        IsRecording = true;
        SourceSummary = loopbackOk ? $"Mic ({micLabel}) + system audio" : $"Mic ({micLabel}) only — system audio unavailable";
    }

    /// <summary>Stops capture and returns the mixed mono 16kHz WAV, or null if nothing was captured.</summary>
    public byte[]? Stop()
    {
        // Calling Stop again, or before Start, returns null.
        if (!IsRecording) return null;
        IsRecording = false;

        try { _mic?.StopRecording(); } catch { }
        try { _loopback?.StopRecording(); } catch { }

        byte[] micRaw, loopRaw;
        WaveFormat? loopFmt;
        lock (_gate)
        {
            // The buffers are copied under the lock so no late callback writes while they are
            // read.
            micRaw = _micPcm?.ToArray() ?? Array.Empty<byte>();
            loopRaw = _loopRaw?.ToArray() ?? Array.Empty<byte>();
            loopFmt = _loopFormat;
        }

        _mic?.Dispose();
        _mic = null;
        _loopback?.Dispose();
        _loopback = null;
        _micPcm?.Dispose();
        _micPcm = null;
        _loopRaw?.Dispose();
        _loopRaw = null;
        _loopFormat = null;

        float[] micSamples = Pcm16ToFloat(micRaw);
        float[] sysSamples = Array.Empty<float>();
        if (loopRaw.Length > 0 && loopFmt != null)
        {
            float[] mono = ToMonoFloat(loopRaw, loopFmt);
            sysSamples = Resample(mono, loopFmt.SampleRate, TargetRate);
            // This is set only when loopback produced samples after conversion.
            CapturedSystemAudio = sysSamples.Length > 0;
        }

        // The shorter stream is padded with silence. Both are aligned from their first sample.
        int total = Math.Max(micSamples.Length, sysSamples.Length);
        if (total == 0) return null;

        var pcm = new byte[total * 2];
        for (int i = 0; i < total; i++)
        {
            float m = i < micSamples.Length ? micSamples[i] : 0f;
            float s = i < sysSamples.Length ? sysSamples[i] : 0f;
            // The sum of two sources can exceed full scale and is clamped, e.g. 0.7 + 0.6 = 1.3
            // becomes 32767.
            short sample = (short)Math.Clamp((m + s) * 32767f, short.MinValue, short.MaxValue);
            // WAV PCM is little-endian: low byte first.
            pcm[i * 2] = (byte)(sample & 0xFF);
            pcm[i * 2 + 1] = (byte)((sample >> 8) & 0xFF);
        }

        return WrapPcmAsWav(pcm, TargetRate, 1, 16);
    }

    public void Dispose()
    {
        try { _mic?.StopRecording(); } catch { }
        try { _loopback?.StopRecording(); } catch { }
        _mic?.Dispose();
        _mic = null;
        _loopback?.Dispose();
        _loopback = null;
        _micPcm?.Dispose();
        _micPcm = null;
        _loopRaw?.Dispose();
        _loopRaw = null;
        IsRecording = false;
    }

    // ── Audio conversion / WAV assembly ──

    private static float[] Pcm16ToFloat(byte[] pcm)
    {
        int count = pcm.Length / 2;
        var result = new float[count];
        for (int i = 0; i < count; i++)
        {
            short s = (short)(pcm[i * 2] | (pcm[i * 2 + 1] << 8));
            // Dividing by 32768 maps -32768 exactly to -1 and keeps results in [-1, 1).
            result[i] = s / 32768f;
        }
        return result;
    }

    /// <summary>Decodes a raw capture buffer (any channels / bit depth) to mono float samples in [-1, 1].</summary>
    private static float[] ToMonoFloat(byte[] raw, WaveFormat fmt)
    {
        int channels = Math.Max(1, fmt.Channels);
        int bytesPerSample = fmt.BitsPerSample / 8;
        // Formats under 8 bits per sample yield no samples.
        if (bytesPerSample == 0) return Array.Empty<float>();
        int frameSize = bytesPerSample * channels;
        // A trailing partial frame is dropped.
        int frames = raw.Length / frameSize;
        var result = new float[frames];
        bool isFloat = fmt.Encoding == WaveFormatEncoding.IeeeFloat;

        for (int f = 0; f < frames; f++)
        {
            int frameStart = f * frameSize;
            float sum = 0;
            for (int c = 0; c < channels; c++)
            {
                int off = frameStart + c * bytesPerSample;
                float sample;
                // Only 32-bit float, 16-bit int and 32-bit int are decoded. Other depths count as
                // silence.
                if (isFloat && bytesPerSample == 4)
                    sample = BitConverter.ToSingle(raw, off);
                else if (bytesPerSample == 2)
                    sample = (short)(raw[off] | (raw[off + 1] << 8)) / 32768f;
                else if (bytesPerSample == 4)
                    sample = BitConverter.ToInt32(raw, off) / 2147483648f;
                else
                    sample = 0;
                sum += sample;
            }
            // Channels are averaged, not summed, so stereo stays within [-1, 1].
            result[f] = sum / channels;
        }
        return result;
    }

    /// <summary>Linear resampler — plenty for speech going to a 16kHz ASR model.</summary>
    private static float[] Resample(float[] input, int srcRate, int dstRate)
    {
        if (input.Length == 0 || srcRate == dstRate) return input;
        double ratio = (double)dstRate / srcRate;
        // For 48000 Hz to 16000 Hz the ratio is 1/3, so 48000 input samples give 16000 output
        // samples.
        int outLen = (int)(input.Length * ratio);
        var output = new float[outLen];
        for (int i = 0; i < outLen; i++)
        {
            double src = i / ratio;
            int i0 = (int)src;
            // The neighbour index is clamped so the final output sample does not read past the
            // input.
            int i1 = Math.Min(i0 + 1, input.Length - 1);
            float frac = (float)(src - i0);
            output[i] = input[i0] * (1 - frac) + input[i1] * frac;
        }
        return output;
    }

    /// <summary>Wraps raw PCM in a minimal RIFF/WAVE header (PCM, little-endian).</summary>
    private static byte[] WrapPcmAsWav(byte[] pcm, int sampleRate, short channels, short bitsPerSample)
    {
        int byteRate = sampleRate * channels * bitsPerSample / 8;
        short blockAlign = (short)(channels * bitsPerSample / 8);
        int dataSize = pcm.Length;
        // The 36 bytes are "WAVE" (4), the fmt chunk header (8) and its body (16), plus the data
        // chunk header (8).
        int chunkSize = 36 + dataSize;

        using var ms = new MemoryStream(44 + pcm.Length);
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8.ToArray());
        w.Write(chunkSize);
        w.Write("WAVE"u8.ToArray());
        w.Write("fmt "u8.ToArray());
        w.Write(16);                 // PCM fmt chunk size
        w.Write((short)1);           // audio format = PCM
        w.Write(channels);
        w.Write(sampleRate);
        w.Write(byteRate);
        w.Write(blockAlign);
        w.Write(bitsPerSample);
        w.Write("data"u8.ToArray());
        w.Write(dataSize);
        w.Write(pcm);
        return ms.ToArray();
    }
}
