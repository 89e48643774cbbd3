// Stand-in for the RenraTor Portal WebAPI: rooms (spaces), their messages and their members.
//
//   GET    /api/portal/rooms/account?accountId=    -> the account's rooms
//   GET    /api/portal/room/{roomId}               -> the room with "users" (its members, with names); 404
//   POST   /api/portal/room/add                    PortalRoomCreate -> {}; the creator joins as "admin"
//   POST   /api/portal/room/update                 PortalRoom -> {} (the name); 404
//   GET    /api/portal/room/{roomId}/messages      -> the thread, oldest first
//   POST   /api/portal/roomMessage/add             PortalRoomChatPost -> the stored message
//   POST   /api/portal/roomMessage/update          PortalRoomChat -> {} (the text); 404
//   DELETE /api/portal/roomMessage/{chatId}        -> {}; 404
//   POST   /api/portal/roomUser/add                PortalRoomUserAdd -> {}
//   POST   /api/portal/roomUser/update             PortalRoomUser -> {} (the role); 404
//   DELETE /api/portal/roomUser/{roomUserId}       -> {}; 404
//
// A message sent with "ai_request" waits ("ai_waiting") for an answer. The AI service is not rebuilt
// here: the first read of the thread that sees the question leaves it waiting, and the next read posts
// a plain stand-in answer (quoting the question) as another message and ends the wait.

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

public sealed class RoomRoutes : IPortalRoutes
{
    private const string AiName = "Work AI";

    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/rooms/account", (long accountId, PortalStore store) =>
            store["rooms"].FindAll("platform_account_id", accountId));

        api.MapGet("/room/{roomId:int}", (int roomId, PortalStore store) =>
        {
            if (store["rooms"].Find(roomId) is not { } room) return ApiResults.NotFound("Room not found.");
            var users = new JsonArray();
            foreach (var member in store["roomUsers"].FindAll("room_id", roomId))
            {
                member["name"] = FullName(store, member.GetLong("user_id"));
                users.Add(member);
            }
            room["users"] = users;
            return Results.Json(room);
        });

        api.MapPost("/room/add", (JsonObject body, PortalStore store) =>
        {
            body.Remove("room_id");
            var room = store["rooms"].Add(body);
            store["roomUsers"].Add(new JsonObject
            {
                ["room_id"] = room.GetLong("room_id"),
                ["user_id"] = room.GetLong("user_id"),
                ["role"] = "admin",
                ["create_date"] = room["create_date"]?.DeepClone(),
            });
            return ApiResults.EmptyObject();
        });

        api.MapPost("/room/update", (JsonObject body, PortalStore store) =>
            store["rooms"].Update(body.GetLong("room_id") ?? 0, row => row["room_name"] = body.GetString("room_name")) is null
                ? ApiResults.NotFound("Room not found.")
                : ApiResults.EmptyObject());

        api.MapGet("/room/{roomId:int}/messages", (int roomId, PortalStore store) =>
        {
            var messages = store["roomMessages"];
            foreach (var question in messages.Where(m => Json.ValueEquals(m["room_id"], roomId) && m.GetBool("ai_waiting") == true))
            {
                var id = question.GetLong("id")!.Value;
                if (question.GetBool("ai_seen") != true)
                {
                    messages.Update(id, row => row["ai_seen"] = true);
                    continue;
                }
                messages.Update(id, row => row["ai_waiting"] = false);
                messages.Add(new JsonObject
                {
                    ["chat_id"] = Guid.NewGuid().ToString(),
                    ["room_id"] = roomId,
                    ["user_id"] = 0,
                    ["sender_name"] = AiName,
                    ["ai_response"] = true,
                    ["post_date"] = DateTimeOffset.Now.ToString("o"),
                    ["message"] = $"You asked: \"{question.GetString("message")}\"\n\n"
                                  + "This is the Portal stand-in's answer; the Work AI service is not part of it.",
                });
            }
            var thread = messages.FindAll("room_id", roomId);
            foreach (var row in thread.Where(r => r.GetBool("ai_response") != true))
                row["sender_name"] = FullName(store, row.GetLong("user_id"));
            return thread;
        });

        api.MapPost("/roomMessage/add", (JsonObject body, PortalStore store) =>
        {
            var row = store["roomMessages"].Add(new JsonObject
            {
                ["chat_id"] = Guid.NewGuid().ToString(),
                ["room_id"] = body.GetLong("room_id"),
                ["user_id"] = body.GetLong("user_id"),
                ["message"] = body.GetString("message") ?? "",
                ["post_date"] = body["post_date"]?.DeepClone() ?? DateTimeOffset.Now.ToString("o"),
                ["ai_waiting"] = body.GetBool("ai_request") == true,
            });
            row["sender_name"] = FullName(store, row.GetLong("user_id"));
            return Results.Json(row);
        });

        api.MapPost("/roomMessage/update", (JsonObject body, PortalStore store) =>
            FindMessage(store, body.GetString("chat_id")) is { } row
            && store["roomMessages"].Update(row.GetLong("id")!.Value, r => r["message"] = body.GetString("message")) is not null
                ? ApiResults.EmptyObject()
                : ApiResults.NotFound("Message not found."));

        api.MapDelete("/roomMessage/{chatId:guid}", (Guid chatId, PortalStore store) =>
            FindMessage(store, chatId.ToString()) is { } row && store["roomMessages"].Remove(row.GetLong("id")!.Value)
                ? ApiResults.EmptyObject()
                : ApiResults.NotFound("Message not found."));

        api.MapPost("/roomUser/add", (JsonObject body, PortalStore store) =>
        {
            var roomId = body.GetLong("room_id");
            if (roomId is null || store["rooms"].Find(roomId.Value) is null) return ApiResults.NotFound("Room not found.");
            if (!store["roomUsers"].Where(u => Json.ValueEquals(u["room_id"], roomId) && Json.ValueEquals(u["user_id"], body.GetLong("user_id"))).Any())
            {
                store["roomUsers"].Add(new JsonObject
                {
                    ["room_id"] = roomId,
                    ["user_id"] = body.GetLong("user_id"),
                    ["role"] = body.GetString("role") ?? "member",
                    ["create_date"] = body["create_date"]?.DeepClone(),
                });
            }
            return ApiResults.EmptyObject();
        });

        api.MapPost("/roomUser/update", (JsonObject body, PortalStore store) =>
            store["roomUsers"].Update(body.GetLong("room_user_id") ?? 0, row => row["role"] = body.GetString("role")) is null
                ? ApiResults.NotFound("Member not found.")
                : ApiResults.EmptyObject());

        api.MapDelete("/roomUser/{roomUserId:long}", (long roomUserId, PortalStore store) =>
            store["roomUsers"].Remove(roomUserId) ? ApiResults.EmptyObject() : ApiResults.NotFound("Member not found."));
    }

    private static JsonObject? FindMessage(PortalStore store, string? chatId) =>
        chatId is null ? null : store["roomMessages"].FindBy("chat_id", chatId);

    private static string FullName(PortalStore store, long? userId) =>
        userId is { } id && store["users"].Find(id) is { } user
            ? $"{user.GetString("strFirstName")} {user.GetString("strLastName")}".Trim()
            : "";
}
