using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// A room (space) — rows of <c>GET /api/portal/rooms/account</c>, the result of
/// <c>GET /api/portal/room/{roomId}</c> and the body of <c>POST /api/portal/room/update</c>.
/// </summary>
public sealed class PortalRoom
{
    [JsonPropertyName("room_id")]
    public int RoomId { get; set; }

    [JsonPropertyName("room_name")]
    public string RoomName { get; set; }

    /// <summary>The room's creator (its owner).</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    /// <summary>The room's members; sent with the room detail.</summary>
    [JsonPropertyName("users")]
    public List<PortalRoomUser> Users { get; set; } = new();

    [JsonIgnore]
    public string DisplayName => string.IsNullOrWhiteSpace(RoomName) ? $"Space {RoomId}" : RoomName;

    /// <summary>One- or two-letter initials for the room's badge.</summary>
    [JsonIgnore]
    public string Initials => NameInitials.Of(DisplayName);
}

/// <summary>
/// One message in a room — rows of <c>GET /api/portal/room/{roomId}/messages</c>, the result of
/// <c>POST /api/portal/roomMessage/add</c> and the body of <c>POST /api/portal/roomMessage/update</c>.
/// <see cref="ChatId"/> is the id <c>DELETE /api/portal/roomMessage/{chatId}</c> takes.
/// </summary>
public sealed partial class PortalRoomChat : ObservableObject
{
    [JsonPropertyName("chat_id")]
    public Guid ChatId { get; set; }

    /// <summary>The author; 0 for a Work AI answer.</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("sender_name")]
    public string SenderName { get; set; }

    [JsonPropertyName("post_date")]
    public DateTimeOffset PostDate { get; set; }

    /// <summary>True for Work AI's answer to an AI-flagged message.</summary>
    [JsonPropertyName("ai_response")]
    public bool IsAssistant { get; set; }

    /// <summary>The AI agent that posted the message, if one did.</summary>
    [JsonPropertyName("agent_name")]
    public string AgentName { get; set; }

    /// <summary>The message body (HTML or plain text).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlainText))]
    [property: JsonPropertyName("message")]
    private string _message = string.Empty;

    /// <summary>True while an AI-flagged message waits for its answer.</summary>
    [ObservableProperty]
    [property: JsonPropertyName("ai_waiting")]
    private bool _aiWaiting;

    /// <summary>Set by the page when the signed-in user wrote the message.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFromOther))]
    [property: JsonIgnore]
    private bool _isMine;

    [ObservableProperty]
    [property: JsonIgnore]
    private bool _isEditing;

    [ObservableProperty]
    [property: JsonIgnore]
    private string _editText = string.Empty;

    [ObservableProperty]
    [property: JsonIgnore]
    private bool _isConfirmingDelete;

    [JsonIgnore]
    public string PlainText => HtmlText.ToPlainText(Message);

    [JsonIgnore]
    public bool IsFromOther => !IsMine && !IsAssistant;

    [JsonIgnore]
    public bool IsAgentPost => !string.IsNullOrWhiteSpace(AgentName);

    /// <summary>e.g. "Oct 26, 3:52 PM".</summary>
    [JsonIgnore]
    public string TimeText => PostDate.ToLocalTime().ToString("MMM d, h:mm tt");
}

/// <summary>Body of <c>POST /api/portal/roomMessage/add</c> — a new message in a room.</summary>
public sealed class PortalRoomChatPost
{
    [JsonPropertyName("message")]
    public string Message { get; set; }

    /// <summary>Asks Work AI to answer the message in the room.</summary>
    [JsonPropertyName("ai_request")]
    public bool AiRequest { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("room_id")]
    public int RoomId { get; set; }

    [JsonPropertyName("room_name")]
    public string RoomName { get; set; }

    [JsonPropertyName("post_date")]
    public DateTimeOffset PostDate { get; set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/room/add</c> — a new room.</summary>
public sealed class PortalRoomCreate
{
    [JsonPropertyName("room_name")]
    public string RoomName { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }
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

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    /// <summary>"admin" or "member".</summary>
    [JsonPropertyName("role")]
    public string Role { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonIgnore]
    public bool IsAdmin => string.Equals(Role, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>Set by the page: this member created the room.</summary>
    [JsonIgnore]
    public bool IsOwner { get; set; }

    /// <summary>Set by the page: the signed-in user may change this member.</summary>
    [JsonIgnore]
    public bool CanManage { get; set; }

    [JsonIgnore]
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? $"User {UserId}" : Name;

    [JsonIgnore]
    public string Initials => NameInitials.Of(DisplayName);

    [JsonIgnore]
    public bool CanPromote => CanManage && !IsAdmin;

    [JsonIgnore]
    public bool CanDemote => CanManage && IsAdmin;

    [JsonIgnore]
    public bool CanRemove => CanManage;
}

/// <summary>Body of <c>POST /api/portal/roomUser/add</c> — adds a user to a room.</summary>
public sealed class PortalRoomUserAdd
{
    [JsonPropertyName("room_id")]
    public int RoomId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("role")]
    public string Role { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    [JsonPropertyName("room_name")]
    public string RoomName { get; set; }
}

/// <summary>Avatar initials of a name, as <see cref="PortalComment.Initials"/> makes them.</summary>
internal static class NameInitials
{
    public static string Of(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "?";
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return string.Concat(parts.Take(2).Select(p => p.Substring(0, 1))).ToUpperInvariant();
    }
}
