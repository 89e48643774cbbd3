// Stand-in for the RenraTor Portal WebAPI: tasks and tickets, their comments, assignees and files,
// and the account's services.
//
//   GET    /api/portal/tasks/account?accountId              -> [PortalTask] of the account
//   GET    /api/portal/tasks/pending?userId&accountId       -> open tasks the user created or is assigned to
//   GET    /api/portal/tasks/pinned?accountId&userId        -> the same, pinned only (the user's "focus")
//   GET    /api/portal/task/{taskId}                        -> PortalTask; 404
//   POST   /api/portal/task/add        NewTaskRequest       -> PortalTask; 400 without a title
//   POST   /api/portal/task/update     PortalTask           -> PortalTask; 400 without a title; 404
//   DELETE /api/portal/task/{taskId}                        -> {} (its comments, assignees and files go too); 404
//   GET    /api/portal/task/{taskId}/comments               -> [PortalComment]
//   POST   /api/portal/taskComment/add     PortalComment    -> PortalComment (new comment_id, date, creator)
//   POST   /api/portal/taskComment/update  PortalComment    -> PortalComment (new text); 404
//   DELETE /api/portal/taskComment/{commentId}              -> {}; 404
//   POST   /api/portal/taskAssignee/addStaff?taskId&userId  -> PortalAssignee; 404
//   POST   /api/portal/taskAssignee/addClient?taskId&clientId -> PortalAssignee; 404
//   DELETE /api/portal/taskAssignee/{assigneeId}            -> {}; 404
//   GET    /api/portal/task/{taskId}/files                  -> [PortalGroupFile]
//   POST   /api/portal/taskFile/upload  multipart group_id, task_id, user_id, file -> PortalGroupFile (bytes kept)
//   POST   /api/portal/taskFile/notify  FileUploadNotification -> {} (recorded in file_notifications)
//   GET    /api/portal/groupFile/{fileId}/download?fileName -> the stored bytes; 404
//   DELETE /api/portal/groupFile/{fileId}                   -> {}; 404
//   GET    /api/portal/services/active?accountId            -> [PortalService] of the account

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>
/// Task rows live in <c>tasks</c>; a task's assignees in <c>task_assignees</c> (returned on the task as
/// <c>staff_assignees</c> / <c>client_assignees</c>), comments in <c>task_comments</c>, files with their
/// bytes (<c>content</c>, base64, never returned) in <c>group_files</c>.
/// </summary>
public sealed class TaskRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/tasks/account", (long accountId, PortalStore store) =>
            store["tasks"].FindAll("platform_account_id", accountId).Select(t => Compose(store, t)).ToList());

        api.MapGet("/tasks/pending", (int userId, long accountId, PortalStore store) =>
            MyOpenTasks(store, accountId, userId).ToList());

        api.MapGet("/tasks/pinned", (long accountId, int userId, PortalStore store) =>
            MyOpenTasks(store, accountId, userId).Where(t => t.GetBool("pinned") == true).ToList());

        api.MapGet("/task/{taskId:long}", (long taskId, PortalStore store) =>
            store["tasks"].Find(taskId) is { } task ? Results.Json(Compose(store, task)) : ApiResults.NotFound("No such task."));

        api.MapPost("/task/add", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            if (string.IsNullOrWhiteSpace(body.GetString("task")))
                return ApiResults.BadRequest("A title is required.");

            var isTicket = string.Equals(body.GetString("task_type"), "ticket", StringComparison.OrdinalIgnoreCase);
            var project = isTicket ? null : store["projects"].Find(body.GetLong("group_id") ?? 0);
            var companyId = isTicket ? body.GetInt("company_id") ?? 0 : project.GetInt("intCompanyId") ?? 0;
            var creatorId = body.GetInt("creator_id") ?? request.HttpContext.CurrentUser().UserId;

            var task = store["tasks"].Add(new JsonObject
            {
                ["task"] = body.GetString("task")!.Trim(),
                ["description"] = body.GetString("description") ?? "",
                ["status"] = body.GetString("status") ?? "new",
                ["priority"] = body.GetString("priority") ?? "low",
                ["task_type"] = isTicket ? "ticket" : "task",
                ["group_id"] = project.GetInt("intGroupId") ?? 0,
                ["group_name"] = project.GetString("strGroupName") ?? "",
                ["milestone_id"] = body.GetInt("milestone_id") ?? 0,
                ["company_id"] = companyId,
                ["company_name"] = store["companies"].Find(companyId).GetString("strCompanyName") ?? "",
                ["client_id"] = body.GetInt("client_id") ?? 0,
                ["service_id"] = body.GetInt("service_id") ?? 0,
                ["creator_id"] = creatorId,
                ["creator"] = UserName(store["users"].Find(creatorId)),
                ["platform_account_id"] = body.GetLong("account_id") ?? request.HttpContext.CurrentUser().AccountId,
                ["pinned"] = false,
                ["estimated_time"] = body.GetString("estimated_time") ?? "",
                ["review_required"] = body.GetBool("review_required") ?? false,
                ["is_billable"] = false,
                ["percentage"] = 0,
                ["start"] = body["start"]?.DeepClone(),
                ["end"] = body["end"]?.DeepClone(),
                ["creation_date"] = DateTimeOffset.UtcNow,
            });
            var taskId = task.GetLong("task_id")!.Value;

            foreach (var assignee in (body["staff_assignees"] as JsonArray ?? []).OfType<JsonObject>())
                AddAssignee(store, taskId, assignee.GetInt("user_id") ?? 0, 0);

            return Results.Json(Compose(store, task));
        });

        api.MapPost("/task/update", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            var taskId = body.GetLong("task_id") ?? 0;
            if (body is null || string.IsNullOrWhiteSpace(body.GetString("task")))
                return ApiResults.BadRequest("A title is required.");

            // Assignees are changed through their own routes, not with the task.
            body.Remove("staff_assignees");
            body.Remove("client_assignees");
            // The ticket lookup filters completed tickets by the day they were completed.
            if (body.GetString("status") == "completed" && store["tasks"].Find(taskId).GetString("status") != "completed")
                body["completed_date"] = DateTimeOffset.UtcNow;
            return store["tasks"].Update(taskId, body) is { } updated
                ? Results.Json(Compose(store, updated))
                : ApiResults.NotFound("No such task.");
        });

        api.MapDelete("/task/{taskId:long}", (long taskId, PortalStore store) =>
        {
            if (!store["tasks"].Remove(taskId)) return ApiResults.NotFound("No such task.");
            store["task_assignees"].RemoveWhere(r => r.GetLong("task_id") == taskId);
            store["task_comments"].RemoveWhere(r => r.GetLong("task_id") == taskId);
            store["group_files"].RemoveWhere(r => r.GetLong("task_id") == taskId);
            return ApiResults.EmptyObject();
        });

        // ── Comments ─────────────────────────────────────────────────────────

        api.MapGet("/task/{taskId:long}/comments", (long taskId, PortalStore store) =>
            store["task_comments"].FindAll("task_id", taskId));

        api.MapPost("/taskComment/add", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            var taskId = body.GetLong("task_id") ?? 0;
            if (store["tasks"].Find(taskId) is null) return ApiResults.NotFound("No such task.");
            var userId = body.GetInt("user_id") ?? request.HttpContext.CurrentUser().UserId;

            return Results.Json(store["task_comments"].Add(new JsonObject
            {
                ["comment_id"] = Guid.NewGuid().ToString(),
                ["task_id"] = taskId,
                ["user_id"] = userId,
                ["creator"] = UserName(store["users"].Find(userId)),
                ["comment"] = body.GetString("comment") ?? "",
                ["comment_date"] = DateTimeOffset.UtcNow,
            }));
        });

        api.MapPost("/taskComment/update", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            if (store["task_comments"].FindBy("comment_id", body.GetString("comment_id")) is not { } comment)
                return ApiResults.NotFound("No such comment.");
            var id = comment.GetLong(store["task_comments"].IdField)!.Value;
            return Results.Json(store["task_comments"].Update(id, new JsonObject { ["comment"] = body.GetString("comment") ?? "" }));
        });

        api.MapDelete("/taskComment/{commentId:guid}", (Guid commentId, PortalStore store) =>
            store["task_comments"].RemoveWhere(r => Json.ValueEquals(r["comment_id"], commentId)) > 0
                ? ApiResults.EmptyObject()
                : ApiResults.NotFound("No such comment."));

        // ── Assignees ────────────────────────────────────────────────────────

        api.MapPost("/taskAssignee/addStaff", (long taskId, int userId, PortalStore store) =>
            store["tasks"].Find(taskId) is null || store["users"].Find(userId) is null
                ? ApiResults.NotFound("No such task or user.")
                : Results.Json(NotificationRoutes.TaskAssigned(store, taskId, userId, AddAssignee(store, taskId, userId, 0))));

        api.MapPost("/taskAssignee/addClient", (long taskId, int clientId, PortalStore store) =>
            store["tasks"].Find(taskId) is null || store["clients"].Find(clientId) is null
                ? ApiResults.NotFound("No such task or client.")
                : Results.Json(AddAssignee(store, taskId, 0, clientId)));

        api.MapDelete("/taskAssignee/{assigneeId:long}", (long assigneeId, PortalStore store) =>
            store["task_assignees"].Remove(assigneeId) ? ApiResults.EmptyObject() : ApiResults.NotFound("No such assignee."));

        // ── Files ────────────────────────────────────────────────────────────

        api.MapGet("/task/{taskId:long}/files", (long taskId, PortalStore store) =>
            store["group_files"].FindAll("task_id", taskId).Select(WithoutContent).ToList());

        api.MapPost("/taskFile/upload", async (HttpRequest request, PortalStore store) =>
        {
            var form = await request.ReadFormAsync(request.HttpContext.RequestAborted);
            if (form.Files.GetFile("file") is not { } file) return ApiResults.BadRequest("No file was sent.");
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer, request.HttpContext.RequestAborted);

            var row = store["group_files"].Add(new JsonObject
            {
                ["group_id"] = long.TryParse(form["group_id"], out var g) ? g : 0,
                ["task_id"] = long.TryParse(form["task_id"], out var t) ? t : 0,
                ["user_id"] = long.TryParse(form["user_id"], out var u) ? u : 0,
                ["file_name"] = Path.GetFileName(file.FileName),
                ["file_size"] = buffer.Length,
                ["upload_date"] = DateTimeOffset.UtcNow,
                ["content"] = Convert.ToBase64String(buffer.ToArray()),
            });
            return Results.Json(WithoutContent(row));
        });

        api.MapPost("/taskFile/notify", (JsonObject body, PortalStore store) =>
        {
            store["file_notifications"].Add(body);
            return ApiResults.EmptyObject();
        });

        api.MapGet("/groupFile/{fileId:int}/download", (int fileId, string? fileName, PortalStore store) =>
            store["group_files"].Find(fileId) is { } file
                ? Results.File(Convert.FromBase64String(file.GetString("content") ?? ""), "application/octet-stream",
                    fileName ?? file.GetString("file_name"))
                : ApiResults.NotFound("No such file."));

        api.MapDelete("/groupFile/{fileId:int}", (int fileId, PortalStore store) =>
            store["group_files"].Remove(fileId) ? ApiResults.EmptyObject() : ApiResults.NotFound("No such file."));

        // ── Services ─────────────────────────────────────────────────────────

        api.MapGet("/services/active", (long accountId, PortalStore store) =>
            store["services"].FindAll("platform_account_id", accountId).Where(s => s.GetBool("active") != false).ToList());
    }

    /// <summary>The task row with its assignees as <c>staff_assignees</c> and <c>client_assignees</c>.</summary>
    public static JsonObject Compose(PortalStore store, JsonObject task)
    {
        var assignees = store["task_assignees"].FindAll("task_id", task.GetLong("task_id"));
        task["staff_assignees"] = new JsonArray(assignees.Where(a => (a.GetInt("client_id") ?? 0) == 0).ToArray<JsonNode?>());
        task["client_assignees"] = new JsonArray(assignees.Where(a => (a.GetInt("client_id") ?? 0) != 0).ToArray<JsonNode?>());
        return task;
    }

    /// <summary>Open tasks of the account that <paramref name="userId"/> created or is assigned to.</summary>
    private static IEnumerable<JsonObject> MyOpenTasks(PortalStore store, long accountId, int userId) =>
        store["tasks"].FindAll("platform_account_id", accountId)
            .Where(t => t.GetString("status") is not ("completed" or "cancelled"))
            .Select(t => Compose(store, t))
            .Where(t => t.GetInt("creator_id") == userId
                        || t["staff_assignees"]!.AsArray().OfType<JsonObject>().Any(a => a.GetInt("user_id") == userId));

    /// <summary>Stores an assignee record (a staff member when <paramref name="clientId"/> is 0) with its name and email.</summary>
    private static JsonObject AddAssignee(PortalStore store, long taskId, int userId, int clientId)
    {
        var person = clientId != 0 ? store["clients"].Find(clientId) : store["users"].Find(userId);
        return store["task_assignees"].Add(new JsonObject
        {
            ["task_id"] = taskId,
            ["user_id"] = userId,
            ["client_id"] = clientId,
            ["name"] = UserName(person),
            ["email"] = person.GetString("strEmail") ?? "",
            ["is_leader"] = false,
        });
    }

    /// <summary>"First Last" of a user or client row.</summary>
    private static string UserName(JsonObject? person) =>
        $"{person.GetString("strFirstName")} {person.GetString("strLastName")}".Trim();

    private static JsonObject WithoutContent(JsonObject file)
    {
        file.Remove("content");
        return file;
    }
}
