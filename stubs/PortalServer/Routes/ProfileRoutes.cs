// Stand-in for the RenraTor Portal WebAPI: a staff member's own profile.
//
//   GET  /api/portal/profile/{userId}                 -> 200 PortalUserProfile (the user row, no password); 404
//   POST /api/portal/profile/update  PortalUserProfile -> 200 {} (saved; an empty strPassword keeps the password);
//                                                         403/404 {"message":...}

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The profile routes, over the <c>users</c> and <c>credentials</c> collections.</summary>
public sealed class ProfileRoutes : IPortalRoutes
{
    private static readonly string[] Fields =
        ["strFirstName", "strLastName", "strEmail", "strMobilePhone", "strAddress", "strCity", "strState", "strZip", "bitMobileOptIn"];

    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/profile/{userId:int}", (int userId, PortalStore store) =>
            store["users"].Find(userId) is { } user ? Results.Json(user) : ApiResults.NotFound("No such user."));

        api.MapPost("/profile/update", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var userId = body.GetInt("intUserID") ?? 0;
            if (userId != ctx.CurrentUser().UserId)
                return Message(StatusCodes.Status403Forbidden, "You can only change your own profile.");

            var patch = new JsonObject();
            foreach (var field in Fields.Where(body.ContainsKey))
                patch[field] = body[field]?.DeepClone();
            if (store["users"].Update(userId, patch) is null)
                return Message(StatusCodes.Status404NotFound, "No such user.");

            if (body.GetString("strPassword") is { Length: > 0 } password)
                store["credentials"].Update(userId, new JsonObject { ["password"] = password });
            return ApiResults.EmptyObject();
        });
    }

    /// <summary>The portal's refusal shape the client reads: <c>{"message":...}</c>.</summary>
    public static IResult Message(int statusCode, string message) =>
        Results.Json(new JsonObject { ["message"] = message }, statusCode: statusCode);
}
