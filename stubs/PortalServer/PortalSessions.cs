// Stand-in for the RenraTor Portal WebAPI: sign-in state (one-time MFA codes and Bearer session tokens)
// and the check that every /api/portal route (other than anonymous ones) has a known token.

using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;

namespace PortalServer;

/// <summary>The signed-in caller of a portal route, from its Bearer token.</summary>
/// <param name="UserId">The user's <c>intUserID</c>.</param>
/// <param name="AccountId">The user's platform account (<c>platformAccountId</c>).</param>
/// <param name="Token">The Bearer token of this session.</param>
/// <param name="Remember">The <c>remember</c> flag sent with the MFA code.</param>
public sealed record PortalUser(int UserId, long AccountId, string Token, bool Remember);

/// <summary>
/// One-time MFA codes (one live code per user) and session tokens. In memory; a restart signs everyone out.
/// </summary>
public sealed class PortalSessions
{
    private readonly ConcurrentDictionary<long, string> _codes = new();
    private readonly ConcurrentDictionary<string, PortalUser> _sessions = new(StringComparer.Ordinal);

    /// <summary>Issues a fresh 6-digit code for the user (replacing any earlier one) and returns it.</summary>
    public string IssueCode(long userId)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        _codes[userId] = code;
        return code;
    }

    /// <summary>The user's live code, if any, without using it up (for tests).</summary>
    public string? PeekCode(long userId) => _codes.TryGetValue(userId, out var code) ? code : null;

    /// <summary>True, and the code is gone, when <paramref name="pin"/> is the user's live code.</summary>
    public bool TryUseCode(long userId, string? pin)
    {
        if (string.IsNullOrWhiteSpace(pin)) return false;
        return _codes.TryRemove(new KeyValuePair<long, string>(userId, pin.Trim()));
    }

    /// <summary>Starts a session and returns it (its <see cref="PortalUser.Token"/> is the new Bearer token).</summary>
    public PortalUser StartSession(int userId, long accountId, bool remember)
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        var user = new PortalUser(userId, accountId, token, remember);
        _sessions[token] = user;
        return user;
    }

    /// <summary>The session of that token, or null.</summary>
    public PortalUser? Find(string? token) =>
        token is not null && _sessions.TryGetValue(token, out var user) ? user : null;

    /// <summary>Forgets the token; false if it was not known.</summary>
    public bool EndSession(string token) => _sessions.TryRemove(token, out _);

    /// <summary>Ends every session of a user (e.g. when the user is removed); returns how many.</summary>
    public int EndSessionsOf(int userId)
    {
        var count = 0;
        foreach (var (token, user) in _sessions)
        {
            if (user.UserId == userId && _sessions.TryRemove(token, out _)) count++;
        }
        return count;
    }

    /// <summary>The token of an <c>Authorization: Bearer ...</c> header, or null.</summary>
    public static string? BearerToken(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        const string scheme = "Bearer ";
        if (!header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
        var token = header[scheme.Length..].Trim();
        return token.Length > 0 ? token : null;
    }
}

/// <summary>The session check and the current-user helper for portal routes.</summary>
public static class PortalSessionExtensions
{
    private static readonly object UserKey = new();

    /// <summary>
    /// Adds the check: a request under <c>/api/portal</c> whose endpoint is not marked
    /// <c>.AllowAnonymous()</c> gets 401 <c>{"message":...}</c> unless it carries a known Bearer token.
    /// A known token is attached to the request for <see cref="CurrentUser"/> on every route.
    /// </summary>
    public static WebApplication UsePortalSessions(this WebApplication app)
    {
        app.Use(async (ctx, next) =>
        {
            var sessions = ctx.RequestServices.GetRequiredService<PortalSessions>();
            if (sessions.Find(PortalSessions.BearerToken(ctx.Request)) is { } user)
            {
                ctx.Items[UserKey] = user;
            }
            else if (ctx.Request.Path.StartsWithSegments(PortalServerApp.ApiPrefix, StringComparison.OrdinalIgnoreCase)
                     && ctx.GetEndpoint() is RouteEndpoint endpoint   // not routing's own 405/415 answers
                     && endpoint.Metadata.GetMetadata<IAllowAnonymous>() is null)
            {
                await ApiResults.Error(StatusCodes.Status401Unauthorized, "Not signed in.").ExecuteAsync(ctx);
                return;
            }
            await next(ctx);
        });
        return app;
    }

    /// <summary>
    /// The signed-in caller. Always set on non-anonymous <c>/api/portal</c> routes; throws elsewhere when
    /// the request has no known token (use <see cref="TryGetCurrentUser"/> there).
    /// </summary>
    public static PortalUser CurrentUser(this HttpContext ctx) =>
        ctx.TryGetCurrentUser() ?? throw new InvalidOperationException("The request has no signed-in portal user.");

    /// <summary>The signed-in caller, or null.</summary>
    public static PortalUser? TryGetCurrentUser(this HttpContext ctx) =>
        ctx.Items.TryGetValue(UserKey, out var user) ? user as PortalUser : null;
}
