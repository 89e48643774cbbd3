using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// Request body for <c>POST /api/portal/client/add</c> (pelvomex
/// <c>AddOrUpdateClient</c> for a new client).
/// </summary>
public sealed class AddClientRequest
{
    [JsonPropertyName("intClientID")]
    public int ClientId { get; set; }

    [JsonPropertyName("strFirstName")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("strLastName")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("strEmail")]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the name and email fields this has no default and is sent as null when unset.
    /// </summary>
    [JsonPropertyName("strMobilePhone")]
    public string MobilePhone { get; set; }

    [JsonPropertyName("intGender")]
    public int Gender { get; set; }

    [JsonPropertyName("intCompanyID")]
    public int CompanyId { get; set; }

    /// <summary>
    /// Defaults to true, so a new client is sent active unless cleared.
    /// </summary>
    [JsonPropertyName("bitActive")]
    public bool IsActive { get; set; } = true;

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }
}

/// <summary>
/// Request body for <c>POST /api/portal/client/updateActive</c> — the bitActive
/// checkbox on an individual participant.
/// </summary>
public sealed class UpdateClientActiveRequest
{
    [JsonPropertyName("intClientID")]
    public int ClientId { get; set; }

    [JsonPropertyName("bitActive")]
    public bool IsActive { get; set; }
}

/// <summary>
/// One discussion comment on a task — pelvomex <c>tblTaskComments</c>. Also the
/// write-side DTO: we POST one JSON comment object rather than form fields.
/// </summary>
public sealed class PortalComment
{
    [JsonPropertyName("comment_id")]
    public Guid CommentId { get; set; }

    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("creator")]
    public string Creator { get; set; }

    /// <summary>HTML body as authored by the commenter.</summary>
    [JsonPropertyName("comment")]
    public string Comment { get; set; }

    [JsonPropertyName("attachment_file")]
    public string AttachmentFile { get; set; }

    [JsonPropertyName("attachment_url")]
    public string AttachmentUrl { get; set; }

    [JsonPropertyName("comment_date")]
    public DateTimeOffset CommentDate { get; set; }

    [JsonPropertyName("client_id")]
    public int ClientId { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; }

    [JsonPropertyName("agent_key")]
    public string AgentKey { get; set; }

    [JsonPropertyName("agent_name")]
    public string AgentName { get; set; }

    /// <summary>Plain-text view of <see cref="Comment"/> for the chat bubble.</summary>
    [JsonIgnore]
    public string CommentText => HtmlText.ToPlainText(Comment);

    /// <summary>
    /// <c>true</c> when the signed-in staff member authored this comment — drives
    /// which chat side the bubble sits on. Set by the ViewModel after loading.
    /// </summary>
    [JsonIgnore]
    public bool IsMine { get; set; }

    /// <summary>One- or two-letter initials for the avatar bubble.</summary>
    [JsonIgnore]
    public string Initials
    {
        get
        {
            // Null, empty or all-space names get "?" so the avatar never renders blank.
            if (string.IsNullOrWhiteSpace(Creator)) return "?";
            // RemoveEmptyEntries drops the gaps left by doubled spaces, so every part has at least
            // one character and Substring(0, 1) cannot throw. Example: "ana  maria lopez" gives
            // "AM"; a single name gives one letter.
            var parts = Creator.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(parts.Take(2).Select(p => p.Substring(0, 1))).ToUpperInvariant();
        }
    }

    /// <summary>Human-readable timestamp, e.g. "Oct 26, 2024 3:52 PM".</summary>
    [JsonIgnore]
    public string DateDisplay => CommentDate.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
}

/// <summary>
/// A pelvomex company (the "company" level of the hierarchy) — person.tblCompany.
/// The array fields on the wire belong to the company edit form and are not
/// modelled here; the company list and detail endpoints don't send them.
/// </summary>
public sealed class PortalCustomer
{
    [JsonPropertyName("intCompanyID")]
    public int CompanyId { get; set; }

    [JsonPropertyName("strCompanyName")]
    public string Name { get; set; }

    [JsonPropertyName("strEmail")]
    public string Email { get; set; }

    [JsonPropertyName("strPhone")]
    public string Phone { get; set; }

    [JsonPropertyName("strFax")]
    public string Fax { get; set; }

    [JsonPropertyName("strAddress")]
    public string Address { get; set; }

    [JsonPropertyName("strCity")]
    public string City { get; set; }

    [JsonPropertyName("strState")]
    public string State { get; set; }

    [JsonPropertyName("strZip")]
    public string Zip { get; set; }

    /// <summary>Always 1 (session scoping); legacy of the SOAP company DTO.</summary>
    [JsonPropertyName("account_id")]
    public int AccountId { get; set; }

    /// <summary>The platform account this company sits under.</summary>
    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("dtmLastUpdated")]
    public DateTime LastUpdated { get; set; }

    /// <summary>The list endpoint adds an <c>active</c> bit per row (CASE WHEN intInactive...).</summary>
    [JsonPropertyName("bitActive")]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Never empty: a blank name falls back to the numeric id, e.g. "Customer #42".
    /// </summary>
    public string DisplayName => !string.IsNullOrWhiteSpace(Name) ? Name : $"Customer #{CompanyId}";

    /// <summary>Update fields the newer customers/getCompanies shape returns beyond the long-standing ones.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extras { get; set; }
}

/// <summary>One row from <c>GET /api/portal/notes/{bookId}/list</c> — onlineNotes.NOTES.</summary>
public sealed class PortalNote
{
    [JsonPropertyName("note_id")]
    public Guid NoteId { get; set; }

    [JsonPropertyName("book_id")]
    public Guid BookId { get; set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>Rich-text HTML body (the sidebar strips tags for its snippet).</summary>
    [JsonPropertyName("note")]
    public string Note { get; set; }

    /// <summary>HTM summary of the note; empty when the author didn't save one.</summary>
    [JsonPropertyName("summary")]
    public string Summary { get; set; }

    [JsonPropertyName("creator")]
    public string Creator { get; set; }

    [JsonPropertyName("creator_id")]
    public int CreatorId { get; set; }

    [JsonPropertyName("last_update_user_name")]
    public string LastUpdateUserName { get; set; }

    [JsonPropertyName("last_update")]
    public DateTimeOffset LastUpdate { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    /// <summary>Embedded URL the note points at, if any.</summary>
    [JsonPropertyName("feature_url")]
    public string FeatureUrl { get; set; }

    [JsonPropertyName("is_public")]
    public bool IsPublic { get; set; }

    /// <summary>Relative URL of the public share link ("noteview.aspx?note_id=…").</summary>
    [JsonPropertyName("public_link")]
    public string PublicLink { get; set; }

    [JsonPropertyName("tags")]
    public List<PortalNoteTag> Tags { get; set; }

    /// <summary>Knowledgebase bit; only settable on save.</summary>
    [JsonPropertyName("knowledge")]
    public bool Knowledge { get; set; }

    /// <summary>Client-enrichment flag for the saved note's response; echoed back on save.</summary>
    [JsonPropertyName("create_summary")]
    public bool CreateSummary { get; set; }

    /// <summary>
    /// Fields this model doesn't declare. The list endpoint also returns the old
    /// SOAP DTO's <c>assigned_users</c> ([]) and <c>activity</c> ([]) — capturing
    /// them here (instead of erroring on <c>[]</c>) keeps the whole array from
    /// failing to deserialize.
    /// </summary>
    [JsonPropertyName("assigned_users")]
    public List<object> AssignedUsers { get; set; } = new();

    /// <summary>
    /// Holds any undeclared properties such as "activity"; "assigned_users" is declared above, so
    /// it lands in AssignedUsers and not here.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData { get; set; }

    /// <summary>Short date for the row; falls back to creation when never updated.</summary>
    [JsonIgnore]
    public string DateDisplay
    {
        get
        {
            // A default LastUpdate means the field was absent or never set, so the creation date
            // is shown instead. If both are default, the result is the local form of the minimum
            // date.
            var d = (LastUpdate != default ? LastUpdate : CreateDate).ToLocalTime();
            return d.ToString("MMM d, yyyy");
        }
    }

    /// <summary>Creation date for the editor header.</summary>
    [JsonIgnore]
    public string CreatedDisplay => $"Created {CreateDate.ToLocalTime():MMM d, yyyy}";

    /// <summary>Last update for the editor header; falls back to creation when never updated.</summary>
    [JsonIgnore]
    public string UpdatedDisplay => $"Updated {(LastUpdate != default ? LastUpdate : CreateDate).ToLocalTime():MMM d, yyyy h:mm tt}";

    /// <summary>
    /// Plain-text snippet for the sidebar row — prefers the HTM summary (the
    /// preview column, "untagged"), else the note body with tags stripped. One line,
    /// trimmed to 140 chars with an ellipsis.
    /// </summary>
    [JsonIgnore]
    public string PreviewText
    {
        get
        {
            // A non-empty summary is returned as is, with no tag stripping, whitespace collapsing
            // or 140-character cap; only the body fallback goes through those steps.
            if (!string.IsNullOrEmpty(Summary)) return Summary;
            var plain = Note ?? string.Empty;
            // Tags become a space rather than nothing, so words split by block tags like "</p><p>"
            // don't run together. Decoding comes after stripping so that encoded brackets such as
            // "&lt;b&gt;" survive as literal text instead of being removed as tags.
            plain = System.Text.RegularExpressions.Regex.Replace(plain, "<[^>]+>", " ");          // strip HTML
            plain = System.Net.WebUtility.HtmlDecode(plain);
            // Collapsing runs after decoding, so non-breaking spaces from "&nbsp;" are folded into
            // the single spaces too.
            plain = System.Text.RegularExpressions.Regex.Replace(plain, @"\s+", " ").Trim();    // collapse whitespace
            // Example: a 200-character plain body becomes its first 140 characters plus "…", 141
            // in all; 140 or fewer pass unchanged.
            return plain.Length > 140 ? plain.Substring(0, 140) + "…" : plain;
        }
    }
}

/// <summary>One saved version of a note — onlineNotes.NOTES_REVISIONS.</summary>
public sealed class PortalNoteRevision
{
    [JsonPropertyName("revision_id")]
    public Guid RevisionId { get; set; }

    /// <summary>The note this revision belongs to (RevisionList scopes to it server-side).</summary>
    [JsonPropertyName("note_id")]
    public Guid NoteId { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("note")]
    public string Note { get; set; }

    [JsonPropertyName("summary")]
    public string Summary { get; set; }

    [JsonPropertyName("modified_by_user_id")]
    public int ModifiedByUserId { get; set; }

    [JsonPropertyName("modified_by_user_name")]
    public string ModifiedByUserName { get; set; }

    [JsonPropertyName("revision_date")]
    public DateTimeOffset RevisionDate { get; set; }

    /// <summary>Title for the row, with a fallback for untitled snapshots.</summary>
    [JsonIgnore]
    public string TitleDisplay => string.IsNullOrWhiteSpace(Title) ? "(untitled)" : Title;

    /// <summary>Human-readable snapshot time, e.g. "Sep 12, 2024 2:51 AM".</summary>
    [JsonIgnore]
    public string DateDisplay => RevisionDate.ToLocalTime().ToString("MMM d, yyyy h:mm tt");

    /// <summary>
    /// Plain text of the snapshot body — the row subtitle. Same strip ladder as
    /// <see cref="PortalNote.PreviewText"/>.
    /// </summary>
    [JsonIgnore]
    public string PreviewText
    {
        get
        {
            var plain = Note ?? string.Empty;
            // Same strip, decode and collapse order as the note preview, but with no summary
            // preference and no length cap, so long snapshots come back whole.
            plain = System.Text.RegularExpressions.Regex.Replace(plain, "<[^>]+>", " ");
            plain = System.Net.WebUtility.HtmlDecode(plain);
            return System.Text.RegularExpressions.Regex.Replace(plain, @"\s+", " ").Trim();
        }
    }
}

/// <summary>
/// One notebook — a row of pelvomex <c>onlineNotes.NOTE_BOOKS</c> (returned by
/// <c>GET /api/portal/noteBooks/list</c>): a named grouping of notes the
/// signed-in staff member owns, with its note count.
/// </summary>
public sealed class PortalNoteBook
{
    [JsonPropertyName("book_id")]
    public Guid BookId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("creator_id")]
    public int CreatorId { get; set; }

    [JsonPropertyName("creator")]
    public string Creator { get; set; }

    /// <summary>How many of the caller's notes are assigned (directly or through a tag) to this book.</summary>
    [JsonPropertyName("notes")]
    public int Notes { get; set; }

    [JsonPropertyName("last_update")]
    public DateTimeOffset LastUpdate { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    /// <summary>Always 1 (session scoping); legacy of the SOAP notebook DTO.</summary>
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    /// <summary>The "NAME" column of the picker panel — falls back to a placeholder on blank names, so this is always non-empty.</summary>
    [JsonIgnore]
    public string DisplayName => !string.IsNullOrWhiteSpace(Name) ? Name : "(unnamed notebook)";

    /// <summary>The "NUMBER OF NOTES" column of the picker panel.</summary>
    [JsonIgnore]
    public string CountDisplay => Notes == 1 ? "1 note" : $"{Notes} notes";
}

/// <summary>
/// One row of the note sidebar's filter picker — a real
/// <see cref="PortalNoteBook"/>, the synthetic "All" row (<c>BookId</c> = empty,
/// <c>IsAll</c>), or the synthetic "Unfiled" row (notes with no notebook at all,
/// pelvomex's <c>_no_book</c> view). ToString is the label, so the ComboBox shows
/// "All"/"Unfiled" (or the notebook name) as its selected text.
/// </summary>
public sealed class NoteBookOption
{
    /// <summary>
    /// Book stays null for the synthetic "All" and "Unfiled" rows; callers must not assume it is
    /// set.
    /// </summary>
    public NoteBookOption(Guid bookId, string label, PortalNoteBook book = null, bool isAll = false)
    {
        BookId = bookId;
        Label = label;
        Book = book;
        IsAll = isAll;
    }

    public Guid BookId { get; }
    public string Label { get; }
    public PortalNoteBook Book { get; }
    public bool IsAll { get; }

    /// <summary>The synthetic "Unfiled" row (pelvomex's <c>_no_book</c>): notes with no notebook at all.</summary>
    public bool IsUnfiled => !IsAll && BookId == Guid.Empty;

    /// <summary>
    /// The ComboBox shows ToString as the selected text, so Label must be the text meant for
    /// display.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// Body of <c>POST /api/portal/noteBooks/assign</c> — pelvomex's
/// <c>notes/notes_book_assign.asp</c>: assign (<c>Assign</c> true) or unassign
/// (false) up to 25 of the caller's notes to one notebook. Unassigning from the
/// Unfiled row (pelvomex's <c>_no_book</c>) sends <c>book_id</c> as the empty
/// GUID, which the server treats as "remove from every notebook".
/// </summary>
public sealed class NoteBookAssignRequest
{
    /// <summary>
    /// The empty GUID here means the Unfiled row; together with Assign false it removes the listed
    /// notes from every notebook.
    /// </summary>
    [JsonPropertyName("book_id")]
    public Guid BookId { get; set; }

    [JsonPropertyName("assign")]
    public bool Assign { get; set; }

    /// <summary>
    /// Starts as an empty list, so serialization sends [] rather than null when nothing is added.
    /// </summary>
    [JsonPropertyName("note_ids")]
    public List<Guid> NoteIds { get; set; } = new();
}

/// <summary>
/// Body of <c>POST /api/portal/staffNotifications/list</c> — pelvomex's
/// <c>MySendBox</c> search box (<c>Access_USERS_MESSAGES.StaffMessagesSearch</c>).
/// <c>agents_only</c> selects the portal's "agent notifications" (sent by an AI
/// agent persona); <c>unread_only</c> keeps just unread ones; <c>take</c> caps
/// the page size (0 = all).
/// </summary>
public sealed class StaffNotificationListRequest
{
    [JsonPropertyName("unread_only")]
    public bool UnreadOnly { get; set; }

    [JsonPropertyName("agents_only")]
    public bool AgentsOnly { get; set; }

    /// <summary>
    /// Defaults to 100; 0 asks for every row.
    /// </summary>
    [JsonPropertyName("take")]
    public int Take { get; set; } = 100;
}

/// <summary>
/// One row of the History page's combined notification list — either a
/// <see cref="PortalInboxNotification"/> (pelvomex's <c>tblNotifications</c>
/// "activity" feed) or a <see cref="PortalStaffNotification"/> (the inbox
/// messages the portal calls "agent notifications"), normalized to the four
/// fields the page actually shows. Built by <see cref="FromInbox"/> /
/// <see cref="FromStaff"/>; the original object rides along in
/// <see cref="Inbox"/> / <see cref="StaffMessageId"/> for the actions the
/// page runs (task link-out, event attendance dialog, mark-read, delete).
/// </summary>
public sealed class PortalNotificationRow
{
    /// <summary>
    /// These two strings are the only values Source is set to by the factories, and they also
    /// prefix Uid, keeping inbox and staff ids from colliding when the message numbers match.
    /// </summary>
    public const string SourceInbox = "inbox";
    public const string SourceStaff = "staff";

    /// <summary>Short headline (inbox notifications can have none).</summary>
    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>One-line preview.</summary>
    [JsonPropertyName("summary")]
    public string Summary { get; set; }

    /// <summary>Full HTML body — the expanded view.</summary>
    [JsonPropertyName("body")]
    public string Body { get; set; }

    [JsonPropertyName("send_date")]
    public DateTimeOffset SendDate { get; set; }

    [JsonPropertyName("read")]
    public bool Read { get; set; }

    /// <summary>Sender display name (agent persona or staff member); empty for system notifications.</summary>
    [JsonPropertyName("from_name")]
    public string FromName { get; set; }

    /// <summary>True when <see cref="FromName"/> is an AI agent persona.</summary>
    [JsonPropertyName("from_agent")]
    public bool FromAgent { get; set; }

    /// <summary>Task/event kind the Open action can jump to (empty otherwise).</summary>
    [JsonPropertyName("ref_type")]
    public string RefType { get; set; }

    /// <summary>Target record id for the Open action (empty otherwise).</summary>
    [JsonPropertyName("ref_id")]
    public string RefId { get; set; }

    /// <summary>Which feed the row came from — <see cref="SourceInbox"/> or <see cref="SourceStaff"/>.</summary>
    [JsonPropertyName("source")]
    public string Source { get; set; } = SourceInbox;

    /// <summary><c>inbox-{intMessageID}</c> / <c>staff-{intMessageID}</c> — stable key for the page's actions.</summary>
    [JsonPropertyName("uid")]
    public string Uid { get; set; } = string.Empty;

    /// <summary>The original inbox row (null for staff rows) — markRead/markUnread/delete/markAllRead need its <c>MessageId</c>.</summary>
    [JsonPropertyName("inbox")]
    public PortalInboxNotification Inbox { get; set; }

    /// <summary>The original staff message's <c>intMessageID</c> (0 for inbox rows).</summary>
    [JsonPropertyName("staff_message_id")]
    public int StaffMessageId { get; set; }

    /// <summary>Normalizes a <c>tblNotifications</c> activity row.</summary>
    public static PortalNotificationRow FromInbox(PortalInboxNotification n) => new()
    {
        Source = SourceInbox,
        Uid = $"inbox-{n.MessageId}",
        Title = n.Title,
        Summary = n.Summary,
        Body = n.Body,
        SendDate = n.SendDate,
        Read = n.Read,
        RefType = n.RefType,
        RefId = n.RefId,
        Inbox = n
    };

    /// <summary>
    /// Normalizes an agent/staff inbox message. These have no Summary column, so
    /// the one-liner is the first line (capped) of the plain-text body.
    /// </summary>
    public static PortalNotificationRow FromStaff(PortalStaffNotification n) => new()
    {
        Source = SourceStaff,
        Uid = $"staff-{n.MessageId}",
        Title = n.Title,
        Summary = FirstLine(HtmlText.ToPlainText(n.Message)),
        Body = n.Message,
        SendDate = n.SendDate,
        Read = n.Read,
        FromName = n.FromName,
        FromAgent = n.FromAgent,
        RefType = n.TaskId > 0 ? "task" : string.Empty,
        RefId = n.TaskId > 0 ? n.TaskId.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty,
        StaffMessageId = n.MessageId
    };

    private static string FirstLine(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        // Only the first line is kept; a trailing '\r' from CRLF text is trimmed so it doesn't end
        // up in the one-liner.
        var eol = text.IndexOf('\n');
        var line = (eol >= 0 ? text[..eol] : text).TrimEnd('\r');
        // Example: a 250-character first line becomes 180 characters plus "…"; shorter lines pass
        // through unchanged. Null or empty input gives an empty string, not null.
        return line.Length > 180 ? line.Substring(0, 180) + "…" : line;
    }
}

/// <summary>
/// A project (pelvomex <c>person.Access_GROUP_INFO</c>) as the portal API serializes
/// it (<c>getGroups</c>/<c>getGroup</c>).
/// </summary>
public sealed class PortalProject
{
    [JsonPropertyName("intGroupId")]
    public int IntGroupId { get; set; }

    [JsonPropertyName("strGroupName")]
    public string StrGroupName { get; set; }

    [JsonPropertyName("strGroupShortDescription")]
    public string StrGroupShortDescription { get; set; }

    [JsonPropertyName("strGroupDescription")]
    public string StrGroupDescription { get; set; }

    [JsonPropertyName("intCompanyId")]
    public int IntCompanyId { get; set; }

    [JsonPropertyName("strCompany")]
    public string StrCompany { get; set; }

    [JsonPropertyName("account_id")]
    public int AccountId { get; set; }

    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    /// <summary>"Project" or "Template".</summary>
    [JsonPropertyName("group_type")]
    public string GroupType { get; set; }

    [JsonPropertyName("bitActive")]
    public bool BitActive { get; set; }

    [JsonPropertyName("isLeader")]
    public bool IsLeader { get; set; }

    [JsonPropertyName("isContact")]
    public bool IsContact { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    /// <summary>
    /// Plain DateTime with no offset, unlike CreateDate; an absent value reads as
    /// DateTime.MinValue.
    /// </summary>
    [JsonPropertyName("target_date")]
    public DateTime TargetDate { get; set; }

    [JsonPropertyName("complete_date")]
    public DateTime CompleteDate { get; set; }

    [JsonPropertyName("intStaff")]
    public int IntStaff { get; set; }

    [JsonPropertyName("intMembers")]
    public int IntMembers { get; set; }

    [JsonPropertyName("total_tasks")]
    public int TotalTasks { get; set; }

    [JsonPropertyName("total_tasks_onhold")]
    public int TotalTasksOnHold { get; set; }

    /// <summary>Sum of the tasks' actual durations, in minutes.</summary>
    [JsonPropertyName("total_minutes")]
    public int TotalMinutes { get; set; }

    /// <summary>Sum of the tasks' estimates, in minutes — the progress denominator.</summary>
    [JsonPropertyName("estimated_minutes")]
    public int EstimatedMinutes { get; set; }

    /// <summary>Server-formatted actual total (h:mm); blank when no minutes.</summary>
    [JsonPropertyName("total_duration_str")]
    public string TotalDurationStr { get; set; }

    /// <summary>Server-formatted estimate total (h:mm).</summary>
    [JsonPropertyName("total_estimated_str")]
    public string TotalEstimatedStr { get; set; }

    [JsonPropertyName("agg_cost")]
    public decimal AggCost { get; set; }

    [JsonPropertyName("agg_rate")]
    public decimal AggRate { get; set; }

    /// <summary>Actual-vs-estimate percent (pelvomex's rounding), capped at 100; 0 when there's no estimate.</summary>
    [JsonIgnore]
    public int Percentage => EstimatedMinutes > 0 ? Math.Min(100, (int)Math.Round(100.0 * TotalMinutes / EstimatedMinutes)) : 0;
}

/// <summary>
/// Request body for <c>POST /api/portal/projects/add</c> — the web app's
/// <c>Project_Add_AddHeader</c> intersection: both user-id fields (the same value,
/// as the modal sends them), the company, an optional name, budget, type (default
/// Project) and billable flag.
/// </summary>
public sealed class AddProjectRequest
{
    [JsonPropertyName("intUserID")]
    public int IntUserId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("intCompanyId")]
    public int IntCompanyId { get; set; }

    /// <summary>Project name; omit/empty for the server's "New Project" default.</summary>
    [JsonPropertyName("strGroupName")]
    public string StrGroupName { get; set; } = string.Empty;

    /// <summary>5 = Project (the server default), 4 = Template.</summary>
    [JsonPropertyName("intGroupTypeId")]
    public int IntGroupTypeId { get; set; } = 5;

    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("account_id")]
    public int AccountId { get; set; } = 1;

    [JsonPropertyName("budget")]
    public decimal Budget { get; set; }

    [JsonPropertyName("billable")]
    public bool Billable { get; set; }
}
