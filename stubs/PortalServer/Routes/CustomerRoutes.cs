// Stand-in for the RenraTor Portal WebAPI: customers (companies) and their clients.
//
//   GET /api/portal/customers/user?userId&accountId   -> [PortalCustomer] the account's companies
//   GET /api/portal/customer/{companyId}/clients      -> [PortalClient] of the company
//   GET /api/portal/customers/getCompanies?userId&accountId -> [PortalCustomer] the account's companies

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>Companies live in <c>companies</c>, clients in <c>clients</c> (keyed by <c>intClientID</c>).</summary>
public sealed class CustomerRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/customers/user", (int userId, long accountId, PortalStore store) =>
            store["companies"].FindAll("platform_account_id", accountId));

        api.MapGet("/customer/{companyId:int}/clients", (int companyId, PortalStore store) =>
            store["clients"].FindAll("intCompanyID", companyId));

        // The Customers page and its clients workspace:
        //   GET  /customers/list?userId&accountId               -> [PortalCustomer] of the account, inactive ones too
        //   GET  /customer/{companyId}                          -> PortalCustomer; 404
        //   POST /customer/add        PortalCustomer            -> the new intCompanyID; 400 without a name
        //   POST /customer/update     PortalCustomer            -> {}; 400 without a name; 404
        //   GET  /customer/{companyId}/tasks?userId             -> [PortalTask] of the company
        //   POST /client/add          AddClientRequest          -> the new intClientID; 400 without an email; 404 no such company
        //   POST /client/updateActive UpdateClientActiveRequest -> {}; 404
        //   POST /client/resendInvite?email                     -> {} (recorded in client_invites); 404
        //   POST /client/unassign?clientId&companyId            -> {} (the client row stays, detached from the company); 404
        //   GET  /customer/{companyId}/ticketVisibility         -> [ClientTicketVisibility] set for the company's clients
        //   POST /client/ticketVisibility?clientId&companyId&visibility -> {} (kept in client_ticket_visibility); 404

        api.MapGet("/customers/list", (int userId, long accountId, PortalStore store) =>
            store["companies"].FindAll("platform_account_id", accountId));

        api.MapGet("/customer/{companyId:int}", (int companyId, PortalStore store) =>
            store["companies"].Find(companyId) is { } company ? Results.Json(company) : ApiResults.NotFound("No such customer."));

        api.MapPost("/customer/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (string.IsNullOrWhiteSpace(body.GetString("strCompanyName")))
                return ApiResults.BadRequest("A company name is required.");
            body.Remove("intCompanyID");
            if ((body.GetLong("platform_account_id") ?? 0) == 0) body["platform_account_id"] = ctx.CurrentUser().AccountId;
            body["dtmLastUpdated"] = DateTimeOffset.UtcNow;
            return Results.Json(store["companies"].Add(body).GetLong("intCompanyID"));
        });

        api.MapPost("/customer/update", (JsonObject body, PortalStore store) =>
        {
            if (string.IsNullOrWhiteSpace(body.GetString("strCompanyName")))
                return ApiResults.BadRequest("A company name is required.");
            body["dtmLastUpdated"] = DateTimeOffset.UtcNow;
            return store["companies"].Update(body.GetLong("intCompanyID") ?? 0, body) is null
                ? ApiResults.NotFound("No such customer.")
                : ApiResults.EmptyObject();
        });

        api.MapGet("/customer/{companyId:int}/tasks", (int companyId, int userId, PortalStore store) =>
            store["tasks"].FindAll("company_id", companyId).Select(t => TaskRoutes.Compose(store, t)).ToList());

        api.MapPost("/client/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (string.IsNullOrWhiteSpace(body.GetString("strEmail")))
                return ApiResults.BadRequest("An email address is required.");
            var companyId = body.GetInt("intCompanyID") ?? 0;
            if (store["companies"].Find(companyId) is null)
                return ApiResults.NotFound("No such customer.");
            var client = store["clients"].Add(new JsonObject
            {
                ["intCompanyID"] = companyId,
                ["strFirstName"] = body.GetString("strFirstName") ?? "",
                ["strLastName"] = body.GetString("strLastName") ?? "",
                ["strEmail"] = body.GetString("strEmail")!.Trim(),
                ["strMobilePhone"] = body.GetString("strMobilePhone"),
                ["bitActive"] = true,
                ["account_id"] = body.GetLong("account_id") ?? ctx.CurrentUser().AccountId,
            });
            return Results.Json(client.GetLong("intClientID"));
        });

        api.MapPost("/client/updateActive", (JsonObject body, PortalStore store) =>
            store["clients"].Update(body.GetLong("intClientID") ?? 0, new JsonObject { ["bitActive"] = body.GetBool("bitActive") ?? false }) is null
                ? ApiResults.NotFound("No such client.")
                : ApiResults.EmptyObject());

        api.MapPost("/client/resendInvite", (string email, PortalStore store) =>
        {
            if (store["clients"].FindBy("strEmail", email) is not { } client)
                return ApiResults.NotFound("No such client.");
            // Nothing is mailed here; a resend only adds a client_invites row.
            store["client_invites"].Add(new JsonObject
            {
                ["intClientID"] = client.GetLong("intClientID"),
                ["email"] = email,
                ["sent"] = DateTimeOffset.UtcNow,
            });
            return ApiResults.EmptyObject();
        });

        api.MapPost("/client/unassign", (int clientId, int companyId, PortalStore store) =>
        {
            if (store["clients"].Find(clientId) is not { } client || client.GetInt("intCompanyID") != companyId)
                return ApiResults.NotFound("No such client for this customer.");
            store["clients"].Update(clientId, new JsonObject { ["intCompanyID"] = 0 });
            store["client_ticket_visibility"].RemoveWhere(r => r.GetInt("intClientID") == clientId && r.GetInt("intCompanyID") == companyId);
            return ApiResults.EmptyObject();
        });

        api.MapGet("/customer/{companyId:int}/ticketVisibility", (int companyId, PortalStore store) =>
            store["client_ticket_visibility"].FindAll("intCompanyID", companyId));

        api.MapPost("/client/ticketVisibility", (int clientId, int companyId, string visibility, PortalStore store) =>
        {
            if (store["clients"].Find(clientId) is null)
                return ApiResults.NotFound("No such client.");
            var rows = store["client_ticket_visibility"];
            if (rows.Where(r => r.GetInt("intClientID") == clientId && r.GetInt("intCompanyID") == companyId).FirstOrDefault() is { } row)
                rows.Update(row.GetLong(rows.IdField)!.Value, new JsonObject { ["visibility"] = visibility });
            else
                rows.Add(new JsonObject { ["intClientID"] = clientId, ["intCompanyID"] = companyId, ["visibility"] = visibility });
            return ApiResults.EmptyObject();
        });
        api.MapGet("/customers/getCompanies", (int userId, long accountId, PortalStore store) =>
            store["companies"].FindAll("platform_account_id", accountId));
    }
}
