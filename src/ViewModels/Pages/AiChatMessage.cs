namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>One message of the open AI Studio thread: the user's question or an answer (markdown).</summary>
public sealed class AiChatMessage
{
    public AiChatMessage(string role, string text, DateTimeOffset timestamp)
    {
        Role = role;
        Text = text;
        Timestamp = timestamp;
    }

    /// <summary>"user", or the answer's type ("ai").</summary>
    public string Role { get; }

    public string Text { get; }

    public DateTimeOffset Timestamp { get; }
}
