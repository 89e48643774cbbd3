// Stand-in for the RenraTor Portal WebAPI: projects (groups).
//
//   GET /api/portal/projects/active?userId&accountId   -> [PortalProject] active projects of the account

namespace PortalServer.Routes;

/// <summary>Projects live in the <c>projects</c> collection.</summary>
public sealed class ProjectRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/projects/active", (int userId, long accountId, PortalStore store) =>
            store["projects"].FindAll("platform_account_id", accountId).Where(p => p.GetBool("bitActive") != false).ToList());
    }
}
