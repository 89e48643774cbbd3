// Stand-in for the RenraTor Portal WebAPI: the time clock (clock in / clock out and the last punch).
//
//   GET  /api/portal/timeClock/last?userId=&accountId=&type=   -> 200 TimeClockEntry (the user's latest punch of that type); 404 when none
//   POST /api/portal/timeClock/punch  TimeClockPunchRequest    -> 200 TimeClockEntry: closes the open punch, or opens a new one
//
// Punches live in the "punches" collection; work_time_str is worked out when a punch is read.

using System.Globalization;
using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The time-clock routes, with real punch state per user.</summary>
public sealed class TimeClockRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/timeClock/last", (int userId, long accountId, string? type, PortalStore store) =>
            LastPunch(store, userId, accountId, type ?? "general") is { } last
                ? Results.Json(WithWorkTime(last))
                : ApiResults.NotFound("No punches yet."));

        api.MapPost("/timeClock/punch", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var userId = body.GetInt("user_id") ?? ctx.CurrentUser().UserId;
            var accountId = body.GetLong("platform_account_id") ?? ctx.CurrentUser().AccountId;
            var type = body.GetString("type") ?? "general";
            var time = ReadTime(body, "punch_time") ?? DateTimeOffset.Now;
            var punches = store["punches"];

            // An open punch is closed by this one; otherwise this one opens a new shift.
            if (LastPunch(store, userId, accountId, type) is { } open && open.GetBool("clocked_in") == true)
            {
                var minutes = (int)Math.Max(0, (time - ReadTime(open, "clock_in_time")!.Value).TotalMinutes);
                var closed = punches.Update(open.GetLong(punches.IdField)!.Value, row =>
                {
                    row["clocked_in"] = false;
                    row["clock_out_time"] = time.ToString("O", CultureInfo.InvariantCulture);
                    row["work_time_minutes"] = minutes;
                });
                return Results.Json(WithWorkTime(closed!));
            }

            var added = punches.Add(new JsonObject
            {
                ["user_id"] = userId,
                ["platform_account_id"] = accountId,
                ["type"] = type,
                ["clocked_in"] = true,
                ["clock_in_time"] = time.ToString("O", CultureInfo.InvariantCulture),
            });
            return Results.Json(WithWorkTime(added));
        });
    }

    private static JsonObject? LastPunch(PortalStore store, int userId, long accountId, string type) =>
        store["punches"].Where(p => Json.ValueEquals(p["user_id"], userId)
                                    && Json.ValueEquals(p["platform_account_id"], accountId)
                                    && Json.ValueEquals(p["type"], type))
            .LastOrDefault();

    private static DateTimeOffset? ReadTime(JsonObject row, string field) =>
        DateTimeOffset.TryParse(row.GetString(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;

    /// <summary>Adds work_time_str: the time since clock-in for an open punch, the worked time for a closed one.</summary>
    internal static JsonObject WithWorkTime(JsonObject punch)
    {
        var start = ReadTime(punch, "clock_in_time") ?? DateTimeOffset.Now;
        var end = punch.GetBool("clocked_in") == true ? DateTimeOffset.Now : ReadTime(punch, "clock_out_time") ?? start;
        var worked = end - start;
        punch["work_time_str"] = worked.TotalHours >= 1 ? $"{(int)worked.TotalHours}h {worked.Minutes}m"
            : worked.TotalMinutes >= 1 ? $"{worked.Minutes}m {worked.Seconds}s"
            : $"{Math.Max(0, worked.Seconds)}s";
        return punch;
    }
}
