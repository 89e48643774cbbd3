// Stand-in for the RenraTor Portal WebAPI: how an area's routes plug in.

namespace PortalServer.Routes;

/// <summary>
/// One area's routes (auth, companies, projects, tasks, ...). Implement it in a class with a parameterless
/// constructor, in its own file under Routes/; <see cref="PortalServerApp.Build"/> finds every
/// implementation by reflection and calls <see cref="Map"/>, so adding an area edits no other file.
/// </summary>
/// <example>
/// <code>
/// public sealed class CompanyRoutes : IPortalRoutes
/// {
///     public void Map(RouteGroupBuilder api)   // api is the /api/portal group
///     {
///         api.MapGet("/customers/list", (HttpContext ctx, PortalStore store) =>
///             store["companies"].FindAll("platform_account_id", ctx.CurrentUser().AccountId));
///
///         api.MapPost("/customers/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
///         {
///             body["platform_account_id"] = ctx.CurrentUser().AccountId;
///             return store["companies"].Add(body).GetLong("intCompanyID");
///         });
///     }
/// }
/// </code>
/// Routes in the group need a signed-in Bearer token; add <c>.AllowAnonymous()</c> to one that must not.
/// Handlers can take <see cref="PortalStore"/>, <see cref="PortalSessions"/> and <c>HttpContext</c> as parameters.
/// </example>
public interface IPortalRoutes
{
    /// <summary>Maps the area's routes onto <paramref name="api"/>, the <c>/api/portal</c> group.</summary>
    void Map(RouteGroupBuilder api);
}
