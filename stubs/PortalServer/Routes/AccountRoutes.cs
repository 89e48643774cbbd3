// Stand-in for the RenraTor Portal WebAPI: the members of a platform account.
//
//   GET /api/portal/account/{accountId}/users   -> [PortalAccountUser] (one row per user of the account)

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>Account members are the <c>users</c> rows of the account; a member's record id is its user id.</summary>
public sealed class AccountRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/account/{accountId:long}/users", (long accountId, PortalStore store) =>
            store["users"].FindAll("platformAccountId", accountId).Select(u => new JsonObject
            {
                ["account_user_id"] = u.GetLong("intUserID"),
                ["user_id"] = u.GetInt("intUserID"),
                ["first_name"] = u.GetString("strFirstName") ?? "",
                ["last_name"] = u.GetString("strLastName") ?? "",
                ["email"] = u.GetString("strEmail") ?? "",
                ["role"] = u.GetString("role") ?? "User",
            }).ToList());
    }
}
