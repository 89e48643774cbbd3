// Stand-in for the RenraTor Portal WebAPI: the signed-in user's notifications and their read state.
//
//   POST /api/portal/notifications/list  InboxNotificationRequest        -> [PortalInboxNotification] of that user sent in [dtmStart, dtmEnd], newest first
//   POST /api/portal/staffNotifications/list  { take }                   -> [PortalStaffNotification] of the caller, newest first (take 0 = all)
//   GET  /api/portal/notifications/unreadCount                           -> the caller's unread inbox + staff notifications, a bare number
//   POST /api/portal/notification/markRead  PortalInboxNotification      -> {}; 404 when the caller has no such notification
//   POST /api/portal/staffNotification/{messageId}/markRead              -> {}; 404 likewise
//   POST /api/portal/staffNotifications/markAllRead                      -> {}
//
// Rows live in "notifications" (inbox) and "staff_notifications", keyed by intMessageID, owned by intUserID.
// Assigning a staff member to a task adds a staff notification for them (TaskAssigned, from TaskRoutes).

using System.Globalization;
using System.Text.Json.Nodes;

namespace PortalServer.Routes;

/// <summary>The notification routes, with real read state per user.</summary>
public sealed class NotificationRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapPost("/notifications/list", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var userId = body.GetInt("intUserID") ?? ctx.CurrentUser().UserId;
            var start = Date(body, "dtmStart") ?? DateTimeOffset.MinValue;
            var end = Date(body, "dtmEnd") ?? DateTimeOffset.MaxValue;
            return Newest(store["notifications"].FindAll("intUserID", userId)
                .Where(n => Date(n, "dtmSendDate") is { } d && d >= start && d <= end)).ToList();
        });

        api.MapPost("/staffNotifications/list", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var rows = Newest(store["staff_notifications"].FindAll("intUserID", ctx.CurrentUser().UserId));
            var take = body.GetInt("take") ?? 100;
            return (take > 0 ? rows.Take(take) : rows).ToList();
        });

        api.MapGet("/notifications/unreadCount", (HttpContext ctx, PortalStore store) =>
        {
            var userId = ctx.CurrentUser().UserId;
            return store["notifications"].FindAll("intUserID", userId).Count(n => n.GetBool("bitRead") != true)
                   + store["staff_notifications"].FindAll("intUserID", userId).Count(n => n.GetBool("bitRead") != true);
        });

        api.MapPost("/notification/markRead", (JsonObject body, HttpContext ctx, PortalStore store) =>
            MarkRead(store["notifications"], body.GetLong("intMessageID") ?? 0, ctx.CurrentUser().UserId));

        api.MapPost("/staffNotification/{messageId:int}/markRead", (int messageId, HttpContext ctx, PortalStore store) =>
            MarkRead(store["staff_notifications"], messageId, ctx.CurrentUser().UserId));

        api.MapPost("/staffNotifications/markAllRead", (HttpContext ctx, PortalStore store) =>
        {
            var notifications = store["staff_notifications"];
            foreach (var row in notifications.FindAll("intUserID", ctx.CurrentUser().UserId))
                notifications.Update(row.GetLong(notifications.IdField)!.Value, r => r["bitRead"] = true);
            return ApiResults.EmptyObject();
        });
    }

    /// <summary>Adds the "assigned to a task" staff notification for <paramref name="userId"/>; returns <paramref name="assignee"/>.</summary>
    public static JsonObject TaskAssigned(PortalStore store, long taskId, int userId, JsonObject assignee)
    {
        var task = store["tasks"].Find(taskId);
        store["staff_notifications"].Add(new JsonObject
        {
            ["intUserID"] = userId,
            ["strTitle"] = "You were assigned a task",
            ["strMessage"] = $"You were assigned to \"{task.GetString("task")}\".",
            ["dtmSendDate"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            ["bitRead"] = false,
            ["strFromName"] = "",
            ["bitFromAgent"] = false,
            ["intTaskID"] = taskId,
        });
        return assignee;
    }

    private static IResult MarkRead(JsonCollection notifications, long messageId, int userId)
    {
        if (notifications.Find(messageId) is not { } row || row.GetInt("intUserID") != userId)
            return ApiResults.NotFound("No such notification.");
        notifications.Update(messageId, r => r["bitRead"] = true);
        return ApiResults.EmptyObject();
    }

    private static IEnumerable<JsonObject> Newest(IEnumerable<JsonObject> rows) =>
        rows.OrderByDescending(n => Date(n, "dtmSendDate") ?? DateTimeOffset.MinValue);

    private static DateTimeOffset? Date(JsonObject row, string field) =>
        DateTimeOffset.TryParse(row.GetString(field), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;
}
