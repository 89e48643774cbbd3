// Stand-in for the RenraTor Portal WebAPI: projects (groups) and their staff.
//
//   GET /api/portal/projects/active?userId&accountId   -> [PortalProject] active projects of the account
//   GET    /api/portal/project/{groupId}/tasks             -> [PortalTask] of the project
//   POST   /api/portal/projects/add    AddProjectRequest   -> PortalProject; 400 {"message"} for an unknown company
//   GET    /api/portal/project/{groupId}                   -> the project row as JSON; 404
//   POST   /api/portal/project/update  (the project row)   -> {}; 400 {"message"} without a name; 404 {"message"}
//   GET    /api/portal/project/{groupId}/staff             -> [PortalProjectStaff]
//   POST   /api/portal/project/{groupId}/member?userId     -> {}; 404 for an unknown project or user
//   DELETE /api/portal/project/{groupId}/member/{userId}   -> {}; 404 when not a member

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>
/// Projects live in the <c>projects</c> collection; a project's members in <c>project_staff</c>
/// (<c>intGroupId</c>, <c>intUserID</c>), counted into the project's <c>intStaff</c>.
/// </summary>
public sealed class ProjectRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/projects/active", (int userId, long accountId, PortalStore store) =>
            store["projects"].FindAll("platform_account_id", accountId).Where(p => p.GetBool("bitActive") != false).ToList());

        api.MapGet("/project/{groupId:int}/tasks", (int groupId, PortalStore store) =>
            store["tasks"].FindAll("group_id", groupId).Select(t => TaskRoutes.Compose(store, t)).ToList());

        api.MapPost("/projects/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (store["companies"].Find(body.GetLong("intCompanyId") ?? 0) is not { } company)
                return Results.BadRequest(new JsonObject { ["message"] = "No such customer." });
            var name = body.GetString("strGroupName")?.Trim();
            return Results.Json(store["projects"].Add(new JsonObject
            {
                ["strGroupName"] = string.IsNullOrEmpty(name) ? "New Project" : name,
                ["intCompanyId"] = company.GetInt("intCompanyID"),
                ["strCompany"] = company.GetString("strCompanyName") ?? "",
                ["account_id"] = 1,
                ["platform_account_id"] = body.GetLong("platform_account_id") ?? ctx.CurrentUser().AccountId,
                ["status"] = "new",
                ["group_type"] = body.GetInt("intGroupTypeId") == 4 ? "Template" : "Project",
                ["bitActive"] = true,
                ["create_date"] = DateTimeOffset.UtcNow,
                ["budget"] = body.GetDecimal("budget") ?? 0m,
                ["billable"] = body.GetBool("billable") ?? false,
                ["intStaff"] = 0,
                ["total_tasks"] = 0,
            }));
        });

        api.MapGet("/project/{groupId:int}", (int groupId, PortalStore store) =>
            store["projects"].Find(groupId) is { } project ? Results.Json(project) : ApiResults.NotFound("No such project."));

        api.MapPost("/project/update", (JsonObject body, PortalStore store) =>
        {
            if (string.IsNullOrWhiteSpace(body.GetString("strGroupName")))
                return Results.BadRequest(new JsonObject { ["message"] = "A project name is required." });
            return store["projects"].Update(body.GetLong("intGroupId") ?? 0, body) is null
                ? Results.NotFound(new JsonObject { ["message"] = "No such project." })
                : ApiResults.EmptyObject();
        });

        api.MapGet("/project/{groupId:int}/staff", (int groupId, PortalStore store) =>
            store["project_staff"].FindAll("intGroupId", groupId)
                .Select(m => store["users"].Find(m.GetLong("intUserID") ?? 0))
                .OfType<JsonObject>()
                .Select(u => new JsonObject
                {
                    ["intUserID"] = u.GetInt("intUserID"),
                    ["strFirstName"] = u.GetString("strFirstName") ?? "",
                    ["strLastName"] = u.GetString("strLastName") ?? "",
                    ["strEmail"] = u.GetString("strEmail") ?? "",
                }).ToList());

        api.MapPost("/project/{groupId:int}/member", (int groupId, int userId, PortalStore store) =>
        {
            if (store["projects"].Find(groupId) is null || store["users"].Find(userId) is null)
                return ApiResults.NotFound("No such project or user.");
            if (!IsMember(store, groupId, userId))
                store["project_staff"].Add(new JsonObject { ["intGroupId"] = groupId, ["intUserID"] = userId });
            CountStaff(store, groupId);
            return ApiResults.EmptyObject();
        });

        api.MapDelete("/project/{groupId:int}/member/{userId:int}", (int groupId, int userId, PortalStore store) =>
        {
            if (store["project_staff"].RemoveWhere(m => m.GetInt("intGroupId") == groupId && m.GetInt("intUserID") == userId) == 0)
                return ApiResults.NotFound("Not a member of this project.");
            CountStaff(store, groupId);
            return ApiResults.EmptyObject();
        });
    }

    private static bool IsMember(PortalStore store, int groupId, int userId) =>
        store["project_staff"].Where(m => m.GetInt("intGroupId") == groupId && m.GetInt("intUserID") == userId).Count > 0;

    /// <summary>Keeps the project's <c>intStaff</c> equal to its member rows.</summary>
    private static void CountStaff(PortalStore store, int groupId) =>
        store["projects"].Update(groupId, p => p["intStaff"] = store["project_staff"].FindAll("intGroupId", groupId).Count);
}
