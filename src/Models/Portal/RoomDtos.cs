using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// A room (space) — rows of <c>GET /api/portal/rooms/account</c>, the result of
/// <c>GET /api/portal/room/{roomId}</c> and the body of <c>POST /api/portal/room/update</c>.
/// </summary>
public sealed class PortalRoom
{
    [JsonPropertyName("room_id")]
    public int RoomId { get; set; }
}

/// <summary>
/// One message in a room — rows of <c>GET /api/portal/room/{roomId}/messages</c>, the result of
/// <c>POST /api/portal/roomMessage/add</c> and the body of <c>POST /api/portal/roomMessage/update</c>.
/// <see cref="ChatId"/> is the id <c>DELETE /api/portal/roomMessage/{chatId}</c> takes.
/// </summary>
public sealed class PortalRoomChat
{
    [JsonPropertyName("chat_id")]
    public Guid ChatId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/roomMessage/add</c> — a new message in a room.</summary>
public sealed class PortalRoomChatPost
{
}

/// <summary>Body of <c>POST /api/portal/room/add</c> — a new room.</summary>
public sealed class PortalRoomCreate
{
}

/// <summary>
/// One member of a room (a room-user record) — the body of <c>POST /api/portal/roomUser/update</c>.
/// <see cref="RoomUserId"/> is the record id <c>DELETE /api/portal/roomUser/{roomUserId}</c> takes,
/// not the user's id.
/// </summary>
public sealed class PortalRoomUser
{
    [JsonPropertyName("room_user_id")]
    public long RoomUserId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/roomUser/add</c> — adds a user to a room.</summary>
public sealed class PortalRoomUserAdd
{
}
