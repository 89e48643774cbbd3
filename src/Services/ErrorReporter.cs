using System.Diagnostics;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop;

/// <summary>
/// Records unexpected errors to errors.log in the app-data folder. Never throws.
/// </summary>
public static class ErrorReporter
{
    private static readonly object Gate = new();

    public static void Capture(string context, Exception ex)
    {
        Debug.WriteLine($"[{context}] {ex}");
        try
        {
            lock (Gate)
                File.AppendAllText(Path.Combine(AppSettings.AppDataFolder, "errors.log"),
                    $"{DateTimeOffset.Now:O} [{context}] {ex}{Environment.NewLine}");
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
