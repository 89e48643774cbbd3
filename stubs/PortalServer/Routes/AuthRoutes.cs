// Stand-in for the RenraTor Portal WebAPI: sign-in (password, then a one-time MFA code), session and sign-out.
//
//   POST /api/portal/auth/login   {"username","password"}       -> 200 {"mfaRequired":true,"userId":1,"destination":"a***@renrator.local"}
//                                                                   400 / 401 {"message":...}; prints "MFA code for <email>: 123456"
//   POST /api/portal/auth/mfa     {"userId","pin","remember"}    -> 200 {"token":"...","user":LoginToken}; 401 {"message":"Invalid verification code."}
//   GET  /api/portal/auth/session (Bearer)                       -> 200 LoginToken; 401
//   POST /api/portal/auth/logout  (Bearer)                       -> 200 {}

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The sign-in routes. Users live in the <c>users</c> collection, passwords in <c>credentials</c>.</summary>
public sealed class AuthRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        var auth = api.MapGroup("/auth");

        auth.MapPost("/login", async (HttpRequest request, PortalStore store, PortalSessions sessions) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            var username = body.GetString("username")?.Trim();
            var password = body.GetString("password");
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return ApiResults.BadRequest("Email and password are required.");

            var user = store["users"].FindBy("strEmail", username);
            var userId = user.GetLong("intUserID");
            var credential = userId is { } id ? store["credentials"].Find(id) : null;
            if (user is null || credential is null
                || !string.Equals(credential.GetString("password"), password, StringComparison.Ordinal)
                || user.GetBool("bitActive") == false)
            {
                return ApiResults.Error(StatusCodes.Status401Unauthorized, "Invalid email or password.");
            }

            var email = user.GetString("strEmail") ?? username;
            var code = sessions.IssueCode(userId!.Value);
            // The code is only written to the console rather than delivered to the user; the
            // masked destination in the answer names where the portal itself would send it.
            Console.WriteLine($"MFA code for {email}: {code}");
            Console.Out.Flush();

            return Results.Json(new JsonObject
            {
                ["mfaRequired"] = true,
                ["userId"] = userId.Value,
                ["destination"] = MaskEmail(email),
            });
        }).AllowAnonymous();

        auth.MapPost("/mfa", async (HttpRequest request, PortalStore store, PortalSessions sessions) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            var userId = body.GetLong("userId");
            if (userId is null || !sessions.TryUseCode(userId.Value, body.GetString("pin"))
                || BuildLoginToken(store, userId.Value) is not { } token)
            {
                return ApiResults.Error(StatusCodes.Status401Unauthorized, "Invalid verification code.");
            }

            var session = sessions.StartSession((int)userId.Value, token.GetLong("platformAccountId") ?? 0,
                body.GetBool("remember") ?? false);
            return Results.Json(new JsonObject { ["token"] = session.Token, ["user"] = token });
        }).AllowAnonymous();

        auth.MapGet("/session", (HttpContext ctx, PortalStore store) =>
            BuildLoginToken(store, ctx.CurrentUser().UserId) is { } token
                ? Results.Json(token)
                : ApiResults.Error(StatusCodes.Status401Unauthorized, "Not signed in."));

        auth.MapPost("/logout", (HttpContext ctx, PortalSessions sessions) =>
        {
            sessions.EndSession(ctx.CurrentUser().Token);
            return ApiResults.EmptyObject();
        });
    }

    /// <summary>
    /// The client's <c>LoginToken</c> for a user: the user row's fields plus its platform account's name and
    /// plan. Null when the user is not in the store.
    /// </summary>
    public static JsonObject? BuildLoginToken(PortalStore store, long userId)
    {
        if (store["users"].Find(userId) is not { } user) return null;
        var accountId = user.GetLong("platformAccountId") ?? 0;
        var account = store["accounts"].Find(accountId);

        return new JsonObject
        {
            ["intUserID"] = user.GetInt("intUserID") ?? (int)userId,
            ["platformAccountId"] = accountId,
            ["strFirstName"] = user.GetString("strFirstName") ?? "",
            ["strLastName"] = user.GetString("strLastName") ?? "",
            ["strEmail"] = user.GetString("strEmail") ?? "",
            ["strMobilePhone"] = user.GetString("strMobilePhone") ?? "",
            ["strAddress"] = user.GetString("strAddress") ?? "",
            ["strCity"] = user.GetString("strCity") ?? "",
            ["strState"] = user.GetString("strState") ?? "",
            ["strZip"] = user.GetString("strZip") ?? "",
            ["role"] = user.GetString("role") ?? "User",
            ["platformAccountName"] = account.GetString("name") ?? "",
            ["planType"] = account.GetString("planType") ?? "",
        };
    }

    /// <summary>"admin@renrator.local" → "a***@renrator.local".</summary>
    public static string MaskEmail(string email)
    {
        var at = email.IndexOf('@');
        if (at <= 0) return "***";
        return email[0] + "***" + email[at..];
    }
}
