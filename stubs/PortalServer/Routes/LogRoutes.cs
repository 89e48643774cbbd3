// Stand-in for the RenraTor Portal WebAPI: the Logs page's time logs and time-clock punches over a date range.
//
//   GET  /api/portal/timeLogs/account?accountId&start&end              -> [PortalTimeLog] of the account logged in [start, end)
//   GET  /api/portal/customer/{companyId}/timeLogs?userId&start&end    -> [PortalTimeLog] on that customer's tasks in [start, end)
//   POST /api/portal/punches/account  PunchRangeRequest                -> [TimeClockEntry] of the account clocked in within [start, end)
//   POST /api/portal/punches/user     PunchRangeRequest                -> [TimeClockEntry] of that user likewise
//
// Time logs come from "time_logs" (as the team routes read them), returned with the names of their user,
// task, project, customer and service; punches from "punches" (as the time clock writes them), with the
// user's first and last name. Dates sent without an offset are read as the stand-in's local time.

using System.Globalization;
using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The Logs page's range routes over the stored time logs and punches.</summary>
public sealed class LogRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/timeLogs/account", (long accountId, string start, string end, PortalStore store) =>
            TimeLogs(store, accountId, start, end, _ => true));

        api.MapGet("/customer/{companyId:int}/timeLogs", (int companyId, int userId, string start, string end, HttpContext ctx, PortalStore store) =>
            TimeLogs(store, ctx.CurrentUser().AccountId, start, end, task => task.GetInt("company_id") == companyId));

        api.MapPost("/punches/account", (JsonObject body, PortalStore store) => Punches(store, body, forUser: false));

        api.MapPost("/punches/user", (JsonObject body, PortalStore store) => Punches(store, body, forUser: true));
    }

    private static List<JsonObject> TimeLogs(PortalStore store, long accountId, string start, string end, Func<JsonObject?, bool> taskFilter)
    {
        var from = Parse(start) ?? DateTimeOffset.MinValue;
        var to = Parse(end) ?? DateTimeOffset.MaxValue;
        return store["time_logs"].FindAll("platform_account_id", accountId)
            .Where(l => Parse(l.GetString("log_date")) is { } d && d >= from && d < to)
            .Select(l => (Log: l, Task: store["tasks"].Find(l.GetLong("task_id") ?? 0)))
            .Where(x => taskFilter(x.Task))
            .Select(x =>
            {
                var user = store["users"].Find(x.Log.GetLong("user_id") ?? 0);
                x.Log["user_name"] = $"{user.GetString("strFirstName")} {user.GetString("strLastName")}".Trim();
                x.Log["task_name"] = x.Task.GetString("task") ?? "";
                x.Log["group_name"] = x.Task.GetString("group_name") ?? "";
                x.Log["company_name"] = x.Task.GetString("company_name") ?? "";
                x.Log["service_name"] = store["services"].Find(x.Log.GetLong("service_id") ?? 0).GetString("name") ?? "";
                return x.Log;
            })
            .ToList();
    }

    private static List<JsonObject> Punches(PortalStore store, JsonObject body, bool forUser)
    {
        var from = Parse(body.GetString("start")) ?? DateTimeOffset.MinValue;
        var to = Parse(body.GetString("end")) ?? DateTimeOffset.MaxValue;
        var userId = body.GetInt("user_id");
        return store["punches"].FindAll("platform_account_id", body.GetLong("platform_account_id") ?? 0)
            .Where(p => !forUser || p.GetInt("user_id") == userId)
            .Where(p => Parse(p.GetString("clock_in_time")) is { } d && d >= from && d < to)
            .Select(p =>
            {
                var user = store["users"].Find(p.GetLong("user_id") ?? 0);
                p["first_name"] = user.GetString("strFirstName") ?? "";
                p["last_name"] = user.GetString("strLastName") ?? "";
                return TimeClockRoutes.WithWorkTime(p);
            })
            .ToList();
    }

    private static DateTimeOffset? Parse(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d : null;
}
