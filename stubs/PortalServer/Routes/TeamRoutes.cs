// Stand-in for the RenraTor Portal WebAPI: team figures, computed from the stored tasks, time logs and
// running work timers.
//
//   GET /api/portal/team/summary?accountId                          -> [PortalTeamSummary], one per active user of the account
//   GET /api/portal/workInProgress/account?accountId                -> [PortalWorkInProgress] running timers of the account
//   GET /api/portal/insights/allTimeHoursByService?userId&accountId -> [InsightsHoursRow] the user's logged hours per service
//   GET /api/portal/staff/{userId}/stats?accountId                  -> PortalPersonStats
//
// Weeks start on Monday; "now" is the stand-in's clock (UTC).

using System.Globalization;
using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>
/// Time logs live in <c>time_logs</c> (<c>user_id</c>, <c>task_id</c>, <c>service_id</c>, <c>log_date</c>,
/// <c>total_minutes</c>); running timers in <c>work_in_progress</c> (<c>progress_id</c>, <c>task_id</c>,
/// <c>user_id</c>, <c>start_date</c>), returned with the user's name and the task's title.
/// </summary>
public sealed class TeamRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/team/summary", (long accountId, PortalStore store) =>
        {
            var week = WeekStart(DateTimeOffset.UtcNow);
            return store["users"].FindAll("platformAccountId", accountId).Where(u => u.GetBool("bitActive") != false).Select(u =>
            {
                var userId = u.GetInt("intUserID") ?? 0;
                var open = OpenTasks(store, accountId, userId);
                var top = open.OrderByDescending(t => PriorityRank(t.GetString("priority")))
                    .ThenBy(t => Date(t, "end") ?? DateTimeOffset.MaxValue).FirstOrDefault();
                var lastWeek = Logs(store, accountId, userId, week.AddDays(-7), week);
                var thisWeek = Logs(store, accountId, userId, week, week.AddDays(7));
                var workload = open.Count >= 6 ? "Heavy" : open.Count >= 3 ? "Normal" : "Light";
                return new JsonObject
                {
                    ["user_id"] = userId,
                    ["user_name"] = UserName(u),
                    ["email"] = u.GetString("strEmail") ?? "",
                    ["workload"] = workload,
                    ["focus_tasks"] = open.Count(t => t.GetString("status") == "inprogress"),
                    ["pinned_tasks"] = open.Count(t => t.GetBool("pinned") == true),
                    ["open_tasks"] = open.Count,
                    ["most_important_task_id"] = top.GetLong("task_id") ?? 0,
                    ["most_important_task"] = top.GetString("task") ?? "",
                    ["hours_last_week"] = Hours(lastWeek),
                    ["logs_last_week"] = lastWeek.Count,
                    ["hours_this_week"] = Hours(thisWeek),
                    ["logs_this_week"] = thisWeek.Count,
                };
            }).ToList();
        });

        api.MapGet("/workInProgress/account", (long accountId, PortalStore store) =>
            store["work_in_progress"].FindAll("platform_account_id", accountId).Select(w =>
            {
                w["user_name"] = UserName(store["users"].Find(w.GetLong("user_id") ?? 0));
                w["task"] = store["tasks"].Find(w.GetLong("task_id") ?? 0).GetString("task") ?? "";
                return w;
            }).ToList());

        api.MapGet("/insights/allTimeHoursByService", (int userId, long accountId, PortalStore store) =>
            Logs(store, accountId, userId, DateTimeOffset.MinValue, DateTimeOffset.MaxValue)
                .GroupBy(l => l.GetLong("service_id") ?? 0)
                .Select(g => new JsonObject
                {
                    ["service"] = store["services"].Find(g.Key).GetString("name") ?? "",
                    ["hours"] = Hours(g.ToList()),
                }).ToList());

        api.MapGet("/staff/{userId:int}/stats", (int userId, long accountId, PortalStore store) =>
        {
            var now = DateTimeOffset.UtcNow;
            var today = new DateTimeOffset(now.UtcDateTime.Date, TimeSpan.Zero);
            var week = WeekStart(now);
            var month = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);
            var open = OpenTasks(store, accountId, userId);
            int DueBetween(DateTimeOffset from, DateTimeOffset to) =>
                open.Count(t => Date(t, "end") is { } end && end >= from && end < to);
            return new JsonObject
            {
                ["past_due"] = DueBetween(DateTimeOffset.MinValue, today),
                ["hours_this_week"] = Hours(Logs(store, accountId, userId, week, week.AddDays(7))),
                ["hours_this_month"] = Hours(Logs(store, accountId, userId, month, month.AddMonths(1))),
                ["hours_last_month"] = Hours(Logs(store, accountId, userId, month.AddMonths(-1), month)),
                ["open_tasks"] = open.Count,
                ["due_this_week"] = DueBetween(week, week.AddDays(7)),
                ["due_next_week"] = DueBetween(week.AddDays(7), week.AddDays(14)),
            };
        });
    }

    /// <summary>Open tasks of the account that the user created or is assigned to (as <c>/tasks/pending</c>).</summary>
    private static List<JsonObject> OpenTasks(PortalStore store, long accountId, int userId) =>
        store["tasks"].FindAll("platform_account_id", accountId)
            .Where(t => t.GetString("status") is not ("completed" or "cancelled"))
            .Select(t => TaskRoutes.Compose(store, t))
            .Where(t => t.GetInt("creator_id") == userId
                        || t["staff_assignees"]!.AsArray().OfType<JsonObject>().Any(a => a.GetInt("user_id") == userId))
            .ToList();

    /// <summary>The user's time logs in the account dated from <paramref name="from"/> up to (not including) <paramref name="to"/>.</summary>
    private static List<JsonObject> Logs(PortalStore store, long accountId, int userId, DateTimeOffset from, DateTimeOffset to) =>
        store["time_logs"].FindAll("platform_account_id", accountId)
            .Where(l => l.GetInt("user_id") == userId && Date(l, "log_date") is { } d && d >= from && d < to)
            .ToList();

    /// <summary>Logged minutes as hours, to two places.</summary>
    private static decimal Hours(List<JsonObject> logs) =>
        Math.Round(logs.Sum(l => l.GetDecimal("total_minutes") ?? 0) / 60m, 2);

    private static DateTimeOffset WeekStart(DateTimeOffset now) =>
        new DateTimeOffset(now.UtcDateTime.Date, TimeSpan.Zero).AddDays(-(((int)now.UtcDateTime.DayOfWeek + 6) % 7));

    private static DateTimeOffset? Date(JsonObject row, string field) =>
        DateTimeOffset.TryParse(row.GetString(field), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    private static int PriorityRank(string? priority) => priority switch
    {
        "low" => 1,
        "moderate" => 2,
        "important" => 3,
        "urgent" => 4,
        "critical" => 5,
        _ => 0,
    };

    private static string UserName(JsonObject? user) =>
        $"{user.GetString("strFirstName")} {user.GetString("strLastName")}".Trim();
}
