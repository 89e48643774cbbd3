/*
 * Signs the user in and out against the Portal through the shared PortalApiClient. LoginAsync
 * posts the credentials and either finishes or returns MfaRequired with the user id, which
 * VerifyMfaAsync then sends back with the code. Both paths end in CompleteAsync, which sets the
 * client's session token, optionally saves the session through the token store and publishes the
 * user on AuthState. TryRestoreSessionAsync checks a saved token at startup and falls back to the
 * saved user when the Portal can't be reached. LogoutAsync notifies the server when a token is
 * set, then clears the store, the token and the state.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.Auth;

/// <summary>
/// Sign-in against the Portal: password, then the one-time code, then a session token that the
/// API client sends with every call and that the token store keeps between starts.
/// </summary>
public sealed class AuthService : IAuthService
{
    private readonly PortalApiClient _api;
    private readonly ITokenStore _store;
    private readonly AuthState _state;

    public AuthService(PortalApiClient api, ITokenStore store, AuthState state)
    {
        _api = api;
        _store = store;
        _state = state;
    }

    public async Task<LoginOutcome> LoginAsync(string username, string password, CancellationToken ct = default)
    {
        // The username may not be blank, but the password is only checked for empty, so a password
        // made of spaces is still sent. The username is trimmed before it is posted.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
            return LoginOutcome.Failed("Enter your email and password.");
        try
        {
            using var response = await _api.Http.PostAsJsonAsync("api/portal/auth/login",
                new LoginRequest(username.Trim(), password), ct).ConfigureAwait(false);
            // A failed status becomes the server's message from ErrorOfAsync, or "Sign-in failed."
            // when the body has none.
            if (!response.IsSuccessStatusCode)
                return LoginOutcome.Failed(await ErrorOfAsync(response, "Sign-in failed.", ct).ConfigureAwait(false));
            var reply = await response.Content.ReadFromJsonAsync<LoginReply>(ct).ConfigureAwait(false);
            if (reply is null) return LoginOutcome.Failed("Sign-in failed.");
            // No token exists yet at this point. The caller passes UserId back to VerifyMfaAsync
            // and can show Destination to say where the code went.
            if (reply.MfaRequired)
                return new LoginOutcome { MfaRequired = true, UserId = reply.UserId, Destination = reply.Destination };
            // A login without a second step always passes remember as true, so its session is
            // saved.
            return await CompleteAsync(reply.Token, reply.User, true, ct).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            return LoginOutcome.Failed("Can't reach the Portal. Check your connection and try again.");
        }
    }

    /// <summary>
    /// userId is the UserId from the MfaRequired outcome of LoginAsync, and remember decides
    /// whether CompleteAsync saves the session.
    /// </summary>
    public async Task<LoginOutcome> VerifyMfaAsync(int userId, string pin, bool remember, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(pin))
            return LoginOutcome.Failed("Enter the verification code.");
        try
        {
            using var response = await _api.Http.PostAsJsonAsync("api/portal/auth/mfa",
                new MfaRequest(userId, pin.Trim(), remember), ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return LoginOutcome.Failed(await ErrorOfAsync(response, "Verification failed.", ct).ConfigureAwait(false));
            var reply = await response.Content.ReadFromJsonAsync<LoginReply>(ct).ConfigureAwait(false);
            // A null reply passes null token and user on, and CompleteAsync turns that into
            // "Sign-in failed.".
            return await CompleteAsync(reply?.Token, reply?.User, remember, ct).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            return LoginOutcome.Failed("Can't reach the Portal. Check your connection and try again.");
        }
    }

    public async Task LogoutAsync(CancellationToken ct = default)
    {
        try
        {
            // The server is only told when a token is set, and the bearer header is put on this
            // one request.
            if (_api.SessionToken is not null)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, "api/portal/auth/logout");
                request.Headers.Authorization = new("Bearer", _api.SessionToken);
                // The response is disposed unread, so any status still leads to the local sign-out
                // below.
                using var _ = await _api.Http.SendAsync(request, ct).ConfigureAwait(false);
            }
        }
        catch (HttpRequestException) { /* signing out locally needs no server */ }
        // The saved file, the client token and the signed-in user are all cleared whether or not
        // the server call succeeded.
        await _store.ClearAsync(ct).ConfigureAwait(false);
        _api.SessionToken = null;
        _state.Set(null);
    }

    public async Task<bool> TryRestoreSessionAsync(CancellationToken ct = default)
    {
        var session = await _store.LoadAsync(ct).ConfigureAwait(false);
        // Without a saved token it returns false and makes no network call.
        if (!session.HasToken) return false;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "api/portal/auth/session");
            // The saved token goes only on this request. The client's SessionToken is set only
            // after the Portal accepts it.
            request.Headers.Authorization = new("Bearer", session.Token);
            using var response = await _api.Http.SendAsync(request, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // Only 401 deletes the saved session. Other failure statuses return false but keep
                // the token for the next start.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    await _store.ClearAsync(ct).ConfigureAwait(false);
                return false;
            }
            // The session endpoint's body is read as the user, and a null body means no restore.
            var user = await response.Content.ReadFromJsonAsync<LoginToken>(ct).ConfigureAwait(false);
            if (user is null) return false;
            _api.SessionToken = session.Token;
            _state.Set(user);
            return true;
        }
        catch (HttpRequestException)
        {
            // The Portal is out of reach: open with the saved user so cached pages still work.
            if (session.User is null) return false;
            // The offline path needs a saved user. It marks the Portal unreachable and then signs
            // in with the saved token and user.
            NetworkStatus.ReportPortalReachable(false);
            _api.SessionToken = session.Token;
            _state.Set(session.User);
            return true;
        }
    }

    /// <summary>
    /// Runs the async restore on the thread pool and blocks the caller until its result is ready.
    /// </summary>
    public bool TryRestoreSession() => Task.Run(() => TryRestoreSessionAsync()).GetAwaiter().GetResult();

    /// <summary>
    /// The shared last step of both sign-in paths. A missing token or user fails without changing
    /// any state.
    /// </summary>
    private async Task<LoginOutcome> CompleteAsync(string? token, LoginToken? user, bool remember, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(token) || user is null)
            return LoginOutcome.Failed("Sign-in failed.");
        _api.SessionToken = token;
        if (remember)
            await _store.SaveAsync(new StoredSession { Token = token, User = user, SavedAt = DateTimeOffset.Now }, ct).ConfigureAwait(false);
        NetworkStatus.ReportPortalReachable(true);
        _state.Set(user);
        // UserId is filled from the user's IntUserID, not from the Portal's userId field.
        return new LoginOutcome { Success = true, UserId = user.IntUserID, User = user };
    }

    /// <summary>
    /// Reads the JSON "message" field of an error reply. A body like {"message":"Account locked"}
    /// gives "Account locked", while a blank message or a body that is not JSON gives the fallback.
    /// </summary>
    private static async Task<string> ErrorOfAsync(HttpResponseMessage response, string fallback, CancellationToken ct)
    {
        try
        {
            var body = await response.Content.ReadFromJsonAsync<ErrorReply>(ct).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(body?.Error) ? fallback : body.Error;
        }
        catch (System.Text.Json.JsonException) { return fallback; }
    }

    /// <summary>
    /// The property attributes give these request records the lower-case JSON names the Portal
    /// endpoints read.
    /// </summary>
    private sealed record LoginRequest(
        [property: JsonPropertyName("username")] string Username,
        [property: JsonPropertyName("password")] string Password);

    private sealed record MfaRequest(
        [property: JsonPropertyName("userId")] int UserId,
        [property: JsonPropertyName("pin")] string Pin,
        [property: JsonPropertyName("remember")] bool Remember);

    /// <summary>
    /// Both the login and the MFA replies are read into this one shape. Only the fields a reply
    /// carries are filled.
    /// </summary>
    private sealed class LoginReply
    {
        [JsonPropertyName("mfaRequired")] public bool MfaRequired { get; set; }
        [JsonPropertyName("userId")] public int UserId { get; set; }
        [JsonPropertyName("destination")] public string? Destination { get; set; }
        [JsonPropertyName("token")] public string? Token { get; set; }
        [JsonPropertyName("user")] public LoginToken? User { get; set; }
    }

    private sealed class ErrorReply
    {
        [JsonPropertyName("message")] public string? Error { get; set; }
    }
}
