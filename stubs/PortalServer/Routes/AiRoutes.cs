// Stand-in for the RenraTor Portal WebAPI: AI Studio threads, the knowledge query, scheduled AI jobs,
// the media catalog, account detail (AI token allowance and usage) and adding a note.
//
//   GET    /api/portal/aiThreads/user?userId=&accountId=   -> the user's threads that are not archived
//   POST   /api/portal/aiThread/history  {thread_id,...}    -> the thread with its requests; 404
//   POST   /api/portal/aiThread/add      PortalAiThread     -> the stored thread (module kept as "thread_<module>")
//   POST   /api/portal/aiThread/update   PortalAiThread     -> the updated thread (title, status); 404
//   POST   /api/portal/ai/knowledgeQuery AiQueryRequest     -> [{type:"ai",message,date,thread_id}]
//   POST   /api/portal/aiJob/add         AiQueryRequest     -> the scheduled job
//   GET    /api/portal/aiJobs/scheduled?accountId=&userId= -> the user's jobs still scheduled
//   POST   /api/portal/aiJob/{jobId}/cancel                 -> {}; 404
//   POST   /api/portal/aiJob/reschedule  PortalAiThreadJob  -> the job with its new schedule_date; 404
//   GET    /api/portal/mediaCatalog/list                    -> the account's media items
//   POST   /api/portal/mediaItem/upload  multipart title, description, ai_enabled, file -> the item
//   POST   /api/portal/mediaItem/update  PortalMediaCatalogItem -> the updated item; 404
//   DELETE /api/portal/mediaItem/{mediaId}                  -> {}; 404
//   GET    /api/portal/account/{accountId}                  -> the account with ai_token_allowance/usage; 404
//
// The AI service itself is not rebuilt: the knowledge query answers with a plain text that quotes the
// question and lists the account's tasks and notes (as its use_tasks/use_notes switches ask) whose text
// holds one of the question's words. The question, its whole request and the answer are recorded in
// the thread, and the answer's words are counted as tokens used on the account.

using System.Text;
using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>
/// AI Studio routes. Rows with Guid ids (<c>aiThreads</c>, <c>aiJobs</c>, <c>mediaCatalog</c>,
/// <c>notes</c>) get the store's numeric <c>id</c> only for updates; it is dropped from answers.
/// File bytes of uploads live in <c>mediaFiles</c>.
/// </summary>
public sealed class AiRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/aiThreads/user", (int userId, long accountId, PortalStore store) =>
            store["aiThreads"].Where(t => t.GetInt("staff_id") == userId && t.GetLong("account_id") == accountId
                                          && t.GetString("status") != "ARCHIVED")
                .Select(Out).ToList());

        api.MapPost("/aiThread/history", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            return FindByGuid(store["aiThreads"], "thread_id", body.GetString("thread_id")) is { } thread
                ? Results.Json(Out(thread))
                : ApiResults.NotFound("No such thread.");
        });

        api.MapPost("/aiThread/add", async (HttpRequest request, HttpContext ctx, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(ctx.RequestAborted) ?? new JsonObject();
            if (!Guid.TryParse(body.GetString("thread_id"), out var id) || id == Guid.Empty) id = Guid.NewGuid();
            var thread = NewThread(ctx.CurrentUser(), id, body.GetString("title") ?? "New thread",
                body.GetString("module"), body.GetInt("staff_id") ?? ctx.CurrentUser().UserId);
            return Out(store["aiThreads"].Add(thread));
        });

        api.MapPost("/aiThread/update", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            if (FindByGuid(store["aiThreads"], "thread_id", body.GetString("thread_id")) is not { } thread)
                return ApiResults.NotFound("No such thread.");
            var updated = store["aiThreads"].Update(thread.GetLong("id")!.Value, row =>
            {
                if (body.GetString("title") is { } title) row["title"] = title;
                if (body.GetString("status") is { } status) row["status"] = status;
            });
            return Results.Json(Out(updated!));
        });

        api.MapPost("/ai/knowledgeQuery", async (HttpRequest request, HttpContext ctx, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(ctx.RequestAborted);
            var question = body.GetString("query")?.Trim();
            if (body is null || string.IsNullOrEmpty(question)) return ApiResults.BadRequest("A query is required.");
            var user = ctx.CurrentUser();

            var threads = store["aiThreads"];
            Guid.TryParse(body.GetString("thread_id"), out var threadId);
            var thread = FindByGuid(threads, "thread_id", threadId.ToString());
            if (thread is null)
            {
                if (threadId == Guid.Empty) threadId = Guid.NewGuid();
                var title = question.Length > 60 ? question[..60] : question;
                thread = threads.Add(NewThread(user, threadId, title,
                    body.GetString("thread_module") ?? body.GetString("module"), user.UserId));
            }

            // No AI model is called here. The answer is built from word matches on the account's
            // tasks and notes, and the tokens added to ai_token_usage are whitespace-separated
            // words of the question and answer, not a model's token count.
            var answer = Answer(store, user.AccountId, question, body);
            var now = DateTimeOffset.UtcNow;
            var recorded = (JsonObject)body.DeepClone();
            recorded["prompt"] = question;
            recorded["outcome"] = answer;
            recorded["create_date"] = now;
            recorded["complete_date"] = now;
            threads.Update(thread.GetLong("id")!.Value, row =>
            {
                if (row["requests"] is not JsonArray requests) row["requests"] = requests = new JsonArray();
                requests.Add(recorded);
            });

            var tokens = CountWords(question) + CountWords(answer);
            store["accounts"].Update(user.AccountId, row => row["ai_token_usage"] = (row.GetLong("ai_token_usage") ?? 0) + tokens);

            return Results.Json(new JsonArray(new JsonObject
            {
                ["type"] = "ai",
                ["message"] = answer,
                ["date"] = now,
                ["thread_id"] = threadId.ToString(),
            }));
        });

        api.MapPost("/aiJob/add", async (HttpRequest request, HttpContext ctx, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(ctx.RequestAborted);
            var question = body.GetString("query")?.Trim();
            if (body is null || string.IsNullOrEmpty(question)) return ApiResults.BadRequest("A query is required.");
            var job = store["aiJobs"].Add(new JsonObject
            {
                ["job_id"] = Guid.NewGuid().ToString(),
                ["title"] = question,
                ["status"] = "SCHEDULED",
                ["schedule_date"] = body.GetString("schedule_date"),
                ["account_id"] = ctx.CurrentUser().AccountId,
                ["user_id"] = body.GetInt("user_id") ?? ctx.CurrentUser().UserId,
                ["thread_id"] = body.GetString("thread_id"),
                ["module"] = body.GetString("module"),
            });
            return Results.Json(Out(job));
        });

        api.MapGet("/aiJobs/scheduled", (long accountId, int userId, PortalStore store) =>
            store["aiJobs"].Where(j => j.GetLong("account_id") == accountId && j.GetInt("user_id") == userId
                                       && j.GetString("status") == "SCHEDULED")
                .Select(Out).ToList());

        api.MapPost("/aiJob/{jobId}/cancel", (string jobId, PortalStore store) =>
        {
            if (FindByGuid(store["aiJobs"], "job_id", jobId) is not { } job) return ApiResults.NotFound("No such job.");
            store["aiJobs"].Update(job.GetLong("id")!.Value, row => row["status"] = "CANCELLED");
            return ApiResults.EmptyObject();
        });

        api.MapPost("/aiJob/reschedule", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            if (FindByGuid(store["aiJobs"], "job_id", body.GetString("job_id")) is not { } job)
                return ApiResults.NotFound("No such job.");
            var updated = store["aiJobs"].Update(job.GetLong("id")!.Value, row => row["schedule_date"] = body.GetString("schedule_date"));
            return Results.Json(Out(updated!));
        });

        api.MapGet("/mediaCatalog/list", (HttpContext ctx, PortalStore store) =>
            store["mediaCatalog"].FindAll("account_id", ctx.CurrentUser().AccountId).Select(Out).ToList());

        api.MapPost("/mediaItem/upload", async (HttpRequest request, HttpContext ctx, PortalStore store) =>
        {
            var form = await request.ReadFormAsync(ctx.RequestAborted);
            if (form.Files.GetFile("file") is not { } file) return ApiResults.BadRequest("A file is required.");
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes, ctx.RequestAborted);

            var mediaId = Guid.NewGuid().ToString();
            store["mediaFiles"].Add(new JsonObject { ["media_id"] = mediaId, ["data"] = Convert.ToBase64String(bytes.ToArray()) });
            var item = store["mediaCatalog"].Add(new JsonObject
            {
                ["media_id"] = mediaId,
                ["title"] = form["title"].ToString() is { Length: > 0 } title ? title : Path.GetFileNameWithoutExtension(file.FileName),
                ["description"] = form["description"].ToString(),
                ["ai_enabled"] = string.Equals(form["ai_enabled"], "true", StringComparison.OrdinalIgnoreCase),
                ["file_name"] = file.FileName,
                ["file_size"] = bytes.Length,
                ["create_date"] = DateTimeOffset.UtcNow,
                ["account_id"] = ctx.CurrentUser().AccountId,
            });
            return Results.Json(Out(item));
        });

        api.MapPost("/mediaItem/update", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            if (FindByGuid(store["mediaCatalog"], "media_id", body.GetString("media_id")) is not { } item)
                return ApiResults.NotFound("No such media item.");
            var updated = store["mediaCatalog"].Update(item.GetLong("id")!.Value, row =>
            {
                row["title"] = body.GetString("title");
                row["description"] = body.GetString("description");
                row["ai_enabled"] = body.GetBool("ai_enabled") ?? false;
            });
            return Results.Json(Out(updated!));
        });

        api.MapDelete("/mediaItem/{mediaId}", (string mediaId, PortalStore store) =>
        {
            if (FindByGuid(store["mediaCatalog"], "media_id", mediaId) is not { } item) return ApiResults.NotFound("No such media item.");
            store["mediaCatalog"].Remove(item.GetLong("id")!.Value);
            store["mediaFiles"].RemoveWhere(f => Json.ValueEquals(f["media_id"], mediaId));
            return ApiResults.EmptyObject();
        });

        api.MapGet("/account/{accountId}", (long accountId, PortalStore store) =>
        {
            if (store["accounts"].Find(accountId) is not { } account) return ApiResults.NotFound("No such account.");
            account["account_id"] = accountId;
            return Results.Json(account);
        });

    }

    private static JsonObject NewThread(PortalUser user, Guid id, string title, string? module, int staffId)
    {
        module ??= "tasks";
        return new JsonObject
        {
            ["thread_id"] = id.ToString(),
            ["title"] = title,
            // The portal keeps AI Studio chats under "thread_" modules, apart from other AI requests.
            ["module"] = module.StartsWith("thread_", StringComparison.OrdinalIgnoreCase) ? module : "thread_" + module,
            ["staff_id"] = staffId,
            ["account_id"] = user.AccountId,
            ["status"] = "ACTIVE",
            ["create_date"] = DateTimeOffset.UtcNow,
            ["requests"] = new JsonArray(),
        };
    }

    /// <summary>The stand-in answer: the question quoted, then the matching tasks and notes the request asks for.</summary>
    private static string Answer(PortalStore store, long accountId, string question, JsonObject request)
    {
        var words = question.Split(question.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
            .Where(w => w.Length > 2).Select(w => w.ToLowerInvariant()).Distinct().ToList();
        bool Matches(string? text) => text is not null && words.Any(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));

        var answer = new StringBuilder();
        answer.Append("**Stand-in answer** (the AI service is not part of the Portal stand-in) to:\n\n> ")
              .Append(question).Append("\n\n");
        var found = false;
        if (request.GetBool("use_tasks") == true)
        {
            foreach (var task in store["tasks"].FindAll("platform_account_id", accountId).Where(t => Matches(t.GetString("task"))))
            {
                if (!found) answer.Append("### Matching tasks and notes\n\n");
                found = true;
                answer.Append("- Task: ").Append(task.GetString("task")).Append(" (").Append(task.GetString("status")).Append(")\n");
            }
        }
        if (request.GetBool("use_notes") == true)
        {
            foreach (var note in store["notes"].FindAll("account_id", accountId).Where(n => Matches(n.GetString("title")) || Matches(n.GetString("note"))))
            {
                if (!found) answer.Append("### Matching tasks and notes\n\n");
                found = true;
                answer.Append("- Note: ").Append(note.GetString("title")).Append('\n');
            }
        }
        if (!found) answer.Append("No matching tasks or notes were found.\n");
        return answer.ToString();
    }

    private static int CountWords(string text) => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    private static JsonObject? FindByGuid(JsonCollection collection, string field, string? id) =>
        Guid.TryParse(id, out var guid) ? collection.FindBy(field, guid) : null;

    /// <summary>A row as answered: without the store's numeric id.</summary>
    private static JsonObject Out(JsonObject row)
    {
        row.Remove("id");
        return row;
    }
}
