// Stand-in for the RenraTor Portal WebAPI: customers (companies) and their clients.
//
//   GET /api/portal/customers/user?userId&accountId   -> [PortalCustomer] the account's companies
//   GET /api/portal/customer/{companyId}/clients      -> [PortalClient] of the company
//   GET /api/portal/customers/getCompanies?userId&accountId -> [PortalCustomer] the account's companies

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

        api.MapGet("/customers/getCompanies", (int userId, long accountId, PortalStore store) =>
            store["companies"].FindAll("platform_account_id", accountId));
    }
}
