using RenraTor.Desktop.Models;

namespace RenraTor.Desktop.Auth;

/// <summary>
/// The session kept between starts. An empty session has no token.
/// </summary>
public sealed class StoredSession
{
    public string? Token { get; set; }
    public LoginToken? User { get; set; }
    public DateTimeOffset SavedAt { get; set; }

    public bool HasToken => !string.IsNullOrEmpty(Token);
}
