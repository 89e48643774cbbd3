// Stand-in for the RenraTor Portal WebAPI: the account's users (the Account page) and its details.
//
//   GET    /api/portal/account/{accountId}/users        -> 200 [PortalAccountUser] (any member of that account); 403
//   POST   /api/portal/accountUser/invite  PortalAccountInvite -> 200 {} (a new User member; prints the invitation)
//   POST   /api/portal/accountUser/update  PortalAccountUser   -> 200 {} (role and support saved)
//   DELETE /api/portal/accountUser/{accountUserId}      -> 200 {} (membership gone, user deactivated and signed out)
//   GET    /api/portal/accountSettings/{accountId}      -> 200 PortalAccountSettings (any member); 403
//   POST   /api/portal/accountSettings/update  PortalAccountSettings -> 200 {}
//
// Changes need an admin of the account; refusals answer {"message":...} (400/403/404/409).
// Memberships live in "accountUsers" (support flag); names, e-mail and role come from the "users" row.

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The Account page's routes.</summary>
public sealed class AccountRoutes : IPortalRoutes
{
    private static readonly string[] SettingsFields =
        ["name", "industry", "primary_contact", "phone", "email", "address_line1", "address_line2", "city", "state", "zip_code", "country"];

    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/account/{accountId:long}/users", (long accountId, HttpContext ctx, PortalStore store) =>
        {
            if (accountId != ctx.CurrentUser().AccountId) return Forbidden();
            return Results.Json(store["accountUsers"].FindAll("account_id", accountId)
                .Select(m => AccountUser(store, m)).OfType<JsonObject>().ToList());
        });

        api.MapPost("/accountUser/invite", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (!IsAdmin(ctx, store)) return Forbidden();
            var first = body.GetString("first_name")?.Trim();
            var last = body.GetString("last_name")?.Trim();
            var email = body.GetString("email")?.Trim();
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(last) || string.IsNullOrEmpty(email) || !email.Contains('@'))
                return ProfileRoutes.Message(StatusCodes.Status400BadRequest, "First name, last name and a valid email are required.");
            if (store["users"].FindBy("strEmail", email) is not null)
                return ProfileRoutes.Message(StatusCodes.Status409Conflict, $"{email} already has an account.");

            var accountId = ctx.CurrentUser().AccountId;
            var user = store["users"].Add(new JsonObject
            {
                ["platformAccountId"] = accountId, ["role"] = "user", ["bitActive"] = true,
                ["strFirstName"] = first, ["strLastName"] = last, ["strEmail"] = email,
            });
            store["accountUsers"].Add(new JsonObject
            {
                ["account_id"] = accountId, ["user_id"] = user.GetLong("intUserID"), ["support"] = false,
            });
            // The invitation is only written to the console and no email is sent, though the
            // message it prints names the invitation email the portal itself sends.
            Console.WriteLine($"Invitation email for {email}: set your password to join the account.");
            Console.Out.Flush();
            return ApiResults.EmptyObject();
        });

        api.MapPost("/accountUser/update", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (!IsAdmin(ctx, store)) return Forbidden();
            if (Membership(ctx, store, body.GetLong("account_user_id") ?? 0) is not { } member)
                return ProfileRoutes.Message(StatusCodes.Status404NotFound, "No such account user.");
            var role = body.GetString("role")?.Trim().ToLowerInvariant();
            if (role is not ("admin" or "projectmanager" or "user"))
                return ProfileRoutes.Message(StatusCodes.Status400BadRequest, "Unknown role.");

            store["users"].Update(member.GetLong("user_id")!.Value, new JsonObject { ["role"] = role });
            store["accountUsers"].Update(member.GetLong("account_user_id")!.Value,
                new JsonObject { ["support"] = body.GetBool("support") ?? false });
            return ApiResults.EmptyObject();
        });

        api.MapDelete("/accountUser/{accountUserId:long}", (long accountUserId, HttpContext ctx, PortalStore store, PortalSessions sessions) =>
        {
            if (!IsAdmin(ctx, store)) return Forbidden();
            if (Membership(ctx, store, accountUserId) is not { } member)
                return ProfileRoutes.Message(StatusCodes.Status404NotFound, "No such account user.");
            var userId = member.GetInt("user_id")!.Value;
            if (userId == ctx.CurrentUser().UserId)
                return ProfileRoutes.Message(StatusCodes.Status400BadRequest, "You can't remove yourself.");

            store["accountUsers"].Remove(accountUserId);
            store["users"].Update(userId, new JsonObject { ["bitActive"] = false });
            sessions.EndSessionsOf(userId);
            return ApiResults.EmptyObject();
        });

        api.MapGet("/accountSettings/{accountId:long}", (long accountId, HttpContext ctx, PortalStore store) =>
        {
            if (accountId != ctx.CurrentUser().AccountId || store["accounts"].Find(accountId) is not { } account)
                return Forbidden();
            account["account_id"] = accountId;
            return Results.Json(account);
        });

        api.MapPost("/accountSettings/update", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (!IsAdmin(ctx, store) || body.GetLong("account_id") != ctx.CurrentUser().AccountId) return Forbidden();
            var patch = new JsonObject();
            foreach (var field in SettingsFields.Where(body.ContainsKey))
                patch[field] = body[field]?.DeepClone();
            store["accounts"].Update(ctx.CurrentUser().AccountId, patch);
            return ApiResults.EmptyObject();
        });
    }

    private static IResult Forbidden() =>
        ProfileRoutes.Message(StatusCodes.Status403Forbidden, "Only an admin of this account can do that.");

    private static bool IsAdmin(HttpContext ctx, PortalStore store) =>
        string.Equals(store["users"].Find(ctx.CurrentUser().UserId).GetString("role"), "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>The membership row with that id in the caller's account, or null.</summary>
    private static JsonObject? Membership(HttpContext ctx, PortalStore store, long accountUserId) =>
        store["accountUsers"].Find(accountUserId) is { } m && m.GetLong("account_id") == ctx.CurrentUser().AccountId ? m : null;

    /// <summary>A membership row joined with its user: the client's <c>PortalAccountUser</c>.</summary>
    private static JsonObject? AccountUser(PortalStore store, JsonObject member)
    {
        if (store["users"].Find(member.GetLong("user_id") ?? 0) is not { } user) return null;
        return new JsonObject
        {
            ["account_user_id"] = member.GetLong("account_user_id"),
            ["user_id"] = user.GetInt("intUserID"),
            ["first_name"] = user.GetString("strFirstName") ?? "",
            ["last_name"] = user.GetString("strLastName") ?? "",
            ["email"] = user.GetString("strEmail") ?? "",
            ["role"] = (user.GetString("role") ?? "user").ToLowerInvariant(),
            ["support"] = member.GetBool("support") ?? false,
        };
    }
}
