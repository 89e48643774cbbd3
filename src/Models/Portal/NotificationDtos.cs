using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// One activity notification — pelvomex <c>tblNotifications</c>. Rows of
/// <c>POST /api/portal/notifications/list</c> and the body of
/// <c>POST /api/portal/notification/markRead</c>.
/// </summary>
public sealed class PortalInboxNotification
{
    [JsonPropertyName("intMessageID")]
    public int MessageId { get; set; }

    /// <summary>Short headline; can be empty.</summary>
    [JsonPropertyName("strTitle")]
    public string? Title { get; set; }

    [JsonPropertyName("strSummary")]
    public string? Summary { get; set; }

    /// <summary>Full HTML body.</summary>
    [JsonPropertyName("strBody")]
    public string? Body { get; set; }

    [JsonPropertyName("dtmSendDate")]
    public DateTimeOffset SendDate { get; set; }

    [JsonPropertyName("bitRead")]
    public bool Read { get; set; }

    /// <summary>Kind of record the notification points at (task, event…); empty when none.</summary>
    [JsonPropertyName("strRefType")]
    public string? RefType { get; set; }

    /// <summary>Id of the record the notification points at; empty when none.</summary>
    [JsonPropertyName("strRefID")]
    public string? RefId { get; set; }
}

/// <summary>
/// One staff inbox message (the portal's "agent notifications") — rows of
/// <c>POST /api/portal/staffNotifications/list</c>. <see cref="MessageId"/> is the id
/// <c>POST /api/portal/staffNotification/{messageId}/markRead</c> takes.
/// </summary>
public sealed class PortalStaffNotification
{
    [JsonPropertyName("intMessageID")]
    public int MessageId { get; set; }

    [JsonPropertyName("strTitle")]
    public string? Title { get; set; }

    /// <summary>HTML or plain-text body; the message has no separate summary.</summary>
    [JsonPropertyName("strMessage")]
    public string? Message { get; set; }

    [JsonPropertyName("dtmSendDate")]
    public DateTimeOffset SendDate { get; set; }

    [JsonPropertyName("bitRead")]
    public bool Read { get; set; }

    /// <summary>Sender display name (agent persona or staff member); empty for system messages.</summary>
    [JsonPropertyName("strFromName")]
    public string? FromName { get; set; }

    /// <summary>True when the sender is an AI agent persona.</summary>
    [JsonPropertyName("bitFromAgent")]
    public bool FromAgent { get; set; }

    /// <summary>The task the message is about; 0 when none.</summary>
    [JsonPropertyName("intTaskID")]
    public long TaskId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/notifications/list</c> — which activity notifications to load.</summary>
public sealed class InboxNotificationRequest
{
    [JsonPropertyName("intUserID")]
    public int UserId { get; set; }

    /// <summary>Earliest send date to include.</summary>
    [JsonPropertyName("dtmStart")]
    public DateTimeOffset Start { get; set; }

    /// <summary>Latest send date to include.</summary>
    [JsonPropertyName("dtmEnd")]
    public DateTimeOffset End { get; set; }
}
