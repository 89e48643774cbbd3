using RenraTor.Desktop.Models;

namespace RenraTor.Desktop.Auth;

/// <summary>
/// The result of a sign-in step: signed in, a code is needed (step 2), or an error to show.
/// </summary>
public sealed class LoginOutcome
{
    public bool Success { get; init; }
    public bool MfaRequired { get; init; }
    public int UserId { get; init; }
    /// <summary>Where the one-time code was sent, masked.</summary>
    public string? Destination { get; init; }
    public string? Error { get; init; }
    public LoginToken? User { get; init; }

    public static LoginOutcome Failed(string error) => new() { Error = error };
}
