// Stand-in for the RenraTor Portal WebAPI: ticket lookup.
//
//   POST /api/portal/tickets/lookup     TicketRequest -> [PortalTask] open tickets of the account matching the filters
//   POST /api/portal/tickets/completed  TicketRequest -> [PortalTask] completed tickets of the account matching the filters
//
// Tickets are the rows of `tasks` with task_type "ticket". Open = neither completed nor cancelled
// (or, with `statuses`, one of those); completed tickets carry `completed_date`. Newest first.

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

public sealed class TicketRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapPost("/tickets/lookup", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            var statuses = Strings(body, "statuses");
            return Lookup(store, body, t => statuses.Count > 0
                ? statuses.Contains(t.GetString("status") ?? "", StringComparer.OrdinalIgnoreCase)
                : t.GetString("status") is not ("completed" or "cancelled"));
        });

        api.MapPost("/tickets/completed", async (HttpRequest request, PortalStore store) =>
        {
            var body = await request.ReadBodyAsync(request.HttpContext.RequestAborted);
            return Lookup(store, body, t => t.GetString("status") == "completed");
        });
    }

    /// <summary>The account's tickets passing <paramref name="state"/> and every filter the body sets.</summary>
    private static List<JsonObject> Lookup(PortalStore store, JsonObject? body, Func<JsonObject, bool> state)
    {
        var companyId = body.GetInt("company_id") ?? 0;
        var member = body.GetString("team_member")?.Trim() ?? "";
        var keyword = body.GetString("keyword")?.Trim() ?? "";
        var tags = Strings(body, "tags");
        var allTags = body.GetBool("match_all_tags") == true;

        return store["tasks"].FindAll("platform_account_id", body.GetLong("account_id") ?? 0)
            .Where(t => t.GetString("task_type") == "ticket" && state(t))
            .Where(t => companyId == 0 || t.GetInt("company_id") == companyId)
            .Where(t => InRange(Date(t, "creation_date"), Date(body, "created_from"), Date(body, "created_to")))
            .Where(t => InRange(Date(t, "completed_date"), Date(body, "completed_from"), Date(body, "completed_to")))
            .Where(t => keyword.Length == 0
                        || $"#{t.GetLong("task_id")} {t.GetString("task")} {t.GetString("description")} {t.GetString("company_name")}"
                            .Contains(keyword, StringComparison.OrdinalIgnoreCase))
            .Where(t =>
            {
                if (tags.Count == 0) return true;
                var own = Strings(t, "tags");
                bool Has(string tag) => own.Contains(tag, StringComparer.OrdinalIgnoreCase);
                return allTags ? tags.All(Has) : tags.Any(Has);
            })
            .Select(t => TaskRoutes.Compose(store, t))
            .Where(t => member.Length == 0
                        || t["staff_assignees"]!.AsArray().OfType<JsonObject>()
                            .Any(a => a.GetString("name")?.Contains(member, StringComparison.OrdinalIgnoreCase) == true))
            .OrderByDescending(t => Date(t, "creation_date"))
            .ToList();
    }

    /// <summary>Whether <paramref name="date"/> falls from the day of <paramref name="from"/> through the day of <paramref name="to"/>; no bound, no check.</summary>
    private static bool InRange(DateTimeOffset? date, DateTimeOffset? from, DateTimeOffset? to) =>
        (from is null || date >= from.Value.Subtract(from.Value.TimeOfDay))
        && (to is null || date < to.Value.Subtract(to.Value.TimeOfDay).AddDays(1));

    private static DateTimeOffset? Date(JsonObject? row, string field) =>
        row?[field] is JsonValue value && value.TryGetValue(out DateTimeOffset d) ? d : null;

    private static List<string> Strings(JsonObject? row, string field) =>
        (row?[field] as JsonArray ?? []).Select(n => n?.ToString() ?? "").ToList();
}
