namespace RenraTor.Desktop.Auth;

public interface IAuthService
{
    /// <summary>Step 1 of login.</summary>
    Task<LoginOutcome> LoginAsync(string username, string password, CancellationToken ct = default);

    /// <summary>Step 2 of login: verifies the MFA code.</summary>
    Task<LoginOutcome> VerifyMfaAsync(int userId, string pin, bool remember, CancellationToken ct = default);

    /// <summary>Ends the session.</summary>
    Task LogoutAsync(CancellationToken ct = default);

    /// <summary>Validate stored credentials and restore the session.</summary>
    Task<bool> TryRestoreSessionAsync(CancellationToken ct = default);

    /// <summary>Synchronous variant of session restore.</summary>
    bool TryRestoreSession();
}
