using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// A task or ticket as the portal serializes it. Rows of <c>GET /api/portal/tasks/pending</c>,
/// <c>/tasks/account</c>, <c>/tasks/pinned</c>, <c>/project/{groupId}/tasks</c>,
/// <c>/customer/{companyId}/tasks</c> and <c>POST /api/portal/tickets/lookup</c> /
/// <c>/tickets/completed</c>; the result of <c>GET /api/portal/task/{taskId}</c> and
/// <c>POST /api/portal/task/add</c>; body and result of <c>POST /api/portal/task/update</c>.
/// </summary>
public sealed class PortalTask
{
    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    /// <summary>The task's title.</summary>
    [JsonPropertyName("task")]
    public string Task { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>Status key: "backlog", "new", "inprogress", ... "cancelled", "completed".</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; }

    /// <summary>Priority key: "low", "moderate", "important", "urgent" or "critical".</summary>
    [JsonPropertyName("priority")]
    public string Priority { get; set; }

    /// <summary>"task" or "ticket".</summary>
    [JsonPropertyName("task_type")]
    public string TaskType { get; set; }

    [JsonPropertyName("group_id")]
    public int GroupId { get; set; }

    [JsonPropertyName("group_name")]
    public string GroupName { get; set; }

    /// <summary>0 = no milestone.</summary>
    [JsonPropertyName("milestone_id")]
    public int MilestoneId { get; set; }

    [JsonPropertyName("company_id")]
    public int CompanyId { get; set; }

    [JsonPropertyName("company_name")]
    public string CompanyName { get; set; }

    /// <summary>A ticket's requestor; 0 = none.</summary>
    [JsonPropertyName("client_id")]
    public int ClientId { get; set; }

    [JsonPropertyName("service_id")]
    public int ServiceId { get; set; }

    [JsonPropertyName("creator_id")]
    public int CreatorId { get; set; }

    [JsonPropertyName("creator")]
    public string Creator { get; set; }

    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("pinned")]
    public bool Pinned { get; set; }

    [JsonPropertyName("estimated_time")]
    public string EstimatedTime { get; set; }

    [JsonPropertyName("review_required")]
    public bool ReviewRequired { get; set; }

    [JsonPropertyName("is_billable")]
    public bool IsBillable { get; set; }

    /// <summary>Share of the estimate logged so far, 0–100.</summary>
    [JsonPropertyName("percentage")]
    public int Percentage { get; set; }

    [JsonPropertyName("start")]
    public DateTimeOffset Start { get; set; }

    /// <summary>The due date; default when the task has none.</summary>
    [JsonPropertyName("end")]
    public DateTimeOffset End { get; set; }

    [JsonPropertyName("creation_date")]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>When time was last logged on the task; default when never.</summary>
    [JsonPropertyName("last_log_date")]
    public DateTimeOffset LastLogDate { get; set; }

    /// <summary>Staff members assigned to the task (each record's id is what removal takes).</summary>
    [JsonPropertyName("staff_assignees")]
    public List<PortalAssignee> StaffAssignees { get; set; } = new();

    /// <summary>Clients assigned to the task.</summary>
    [JsonPropertyName("client_assignees")]
    public List<PortalAssignee> ClientAssignees { get; set; } = new();

    /// <summary>The card and row heading (the task's title).</summary>
    [JsonIgnore]
    public string Title => Task;

    [JsonIgnore]
    public string ProjectName => GroupName;

    [JsonIgnore]
    public bool IsTicket => string.Equals(TaskType, "ticket", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsComplete => string.Equals(Status, "completed", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool IsCancelled => string.Equals(Status, "cancelled", StringComparison.OrdinalIgnoreCase);

    /// <summary>Low 1 … critical 5; 0 for an unknown priority. Higher sorts first.</summary>
    [JsonIgnore]
    public int PriorityRank => Priority?.ToLowerInvariant() switch
    {
        "low" => 1,
        "moderate" => 2,
        "important" => 3,
        "urgent" => 4,
        "critical" => 5,
        _ => 0,
    };

    /// <summary>The description as one line of plain text.</summary>
    [JsonIgnore]
    public string Subtitle => HtmlText.ToPlainText(Description);

    [JsonIgnore]
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

    /// <summary>Important, urgent and critical tasks carry their priority as a badge.</summary>
    [JsonIgnore]
    public bool HasBadge => PriorityRank >= 3;

    [JsonIgnore]
    public string BadgeText => Priority?.ToUpperInvariant() ?? string.Empty;

    [JsonIgnore]
    public bool HasDueDate => End != default;

    /// <summary>e.g. "Due Jan 20".</summary>
    [JsonIgnore]
    public string DueLabel => HasDueDate ? "Due " + End.ToLocalTime().ToString("MMM d") : string.Empty;

    /// <summary>e.g. "Jan 20, 2026"; empty without a due date.</summary>
    [JsonIgnore]
    public string DueDateText => HasDueDate ? End.ToLocalTime().ToString("MMM d, yyyy") : string.Empty;

    /// <summary>An open task whose due day has passed.</summary>
    [JsonIgnore]
    public bool IsPastDue => HasDueDate && !IsComplete && !IsCancelled && End.ToLocalTime().Date < DateTime.Today;

    /// <summary>An open task due today.</summary>
    [JsonIgnore]
    public bool IsDueToday => HasDueDate && !IsComplete && !IsCancelled && End.ToLocalTime().Date == DateTime.Today;

    /// <summary>Percent complete, for the "40%" row text.</summary>
    [JsonIgnore]
    public int Progress => Percentage;

    /// <summary>A ticket's tags, e.g. "billing".</summary>
    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = new();

    // Ticket rows (the Tickets page).

    /// <summary>e.g. "#12".</summary>
    [JsonIgnore]
    public string TicketNumber => $"#{TaskId}";

    /// <summary>The customer and, when there is one, the project: "Acme Manufacturing / Website Refresh".</summary>
    [JsonIgnore]
    public string SubjectLine => string.Join(" / ", new[] { CompanyName, GroupName }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>The first staff assignee, with "+N" for the others; empty when none.</summary>
    [JsonIgnore]
    public string AssignedTeamMemberDisplay => StaffAssignees.Count switch
    {
        0 => string.Empty,
        1 => StaffAssignees[0].Name,
        _ => $"{StaffAssignees[0].Name} +{StaffAssignees.Count - 1}",
    };

    /// <summary>Every staff assignee's name.</summary>
    [JsonIgnore]
    public string AssigneeTooltip => string.Join(", ", StaffAssignees.Select(a => a.Name));

    [JsonIgnore]
    public string StatusDisplay => StatusLabel(Status);

    /// <summary>e.g. "In progress — created Jan 5, 2026 by Alex Admin".</summary>
    [JsonIgnore]
    public string Tooltip => $"{StatusDisplay} — created {CreationDate.ToLocalTime():MMM d, yyyy}" + (string.IsNullOrWhiteSpace(Creator) ? "" : $" by {Creator}");

    [JsonIgnore]
    public Avalonia.Media.IBrush StatusBrush => Avalonia.Media.Brush.Parse(Status?.ToLowerInvariant() switch
    {
        "new" => "#1A8C9C",
        "inprogress" => "#2F6FD0",
        "pendingreview" or "inreview" or "testing" => "#7A4FC4",
        "waitingcustomer" or "waitingteammember" => "#D9822B",
        "completed" => "#1F9D55",
        _ => "#5B6B7C",
    });

    /// <summary>"Low" … "Critical".</summary>
    [JsonIgnore]
    public string PriorityDisplay => string.IsNullOrEmpty(Priority) ? string.Empty : char.ToUpperInvariant(Priority[0]) + Priority[1..].ToLowerInvariant();

    [JsonIgnore]
    public string PriorityTooltip => $"Priority: {PriorityDisplay}";

    [JsonIgnore]
    public Avalonia.Media.IBrush PriorityBrush => Avalonia.Media.Brush.Parse(PriorityRank switch
    {
        5 => "#B73127",
        4 => "#D9532B",
        3 => "#D9822B",
        2 => "#2F6FD0",
        _ => "#5B6B7C",
    });

    /// <summary>The row's dot: red when past due, else the status colour.</summary>
    [JsonIgnore]
    public Avalonia.Media.IBrush SwatchBrush => IsPastDue ? Avalonia.Media.Brush.Parse("#B73127") : StatusBrush;

    /// <summary>The display name of a status key: "inprogress" → "In progress".</summary>
    public static string StatusLabel(string status) => status?.ToLowerInvariant() switch
    {
        "backlog" => "Backlog",
        "new" => "New",
        "inprogress" => "In progress",
        "pendingreview" => "Pending review",
        "testing" => "Testing",
        "waitingcustomer" => "Waiting on customer",
        "waitingteammember" => "Waiting on team member",
        "inreview" => "In review",
        "onhold" => "On hold",
        "cancelled" => "Cancelled",
        "completed" => "Completed",
        _ => status ?? string.Empty,
    };
}

/// <summary>Request body for <c>POST /api/portal/task/add</c> — a new task or ticket.</summary>
public sealed class NewTaskRequest
{
    [JsonPropertyName("task")]
    public string Task { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("priority")]
    public string Priority { get; set; }

    /// <summary>"ticket" for a ticket; null for a task.</summary>
    [JsonPropertyName("task_type")]
    public string TaskType { get; set; }

    /// <summary>e.g. "8h" or "1:30".</summary>
    [JsonPropertyName("estimated_time")]
    public string EstimatedTime { get; set; }

    /// <summary>The platform account.</summary>
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("service_id")]
    public int ServiceId { get; set; }

    [JsonPropertyName("group_id")]
    public int GroupId { get; set; }

    [JsonPropertyName("milestone_id")]
    public int MilestoneId { get; set; }

    [JsonPropertyName("creator_id")]
    public int CreatorId { get; set; }

    [JsonPropertyName("company_id")]
    public int CompanyId { get; set; }

    [JsonPropertyName("client_id")]
    public int ClientId { get; set; }

    [JsonPropertyName("review_required")]
    public bool ReviewRequired { get; set; }

    [JsonPropertyName("start")]
    public DateTimeOffset Start { get; set; }

    [JsonPropertyName("end")]
    public DateTimeOffset End { get; set; }

    [JsonPropertyName("staff_assignees")]
    public List<NewTaskAssignee> StaffAssignees { get; set; } = new();
}

/// <summary>One staff member to assign in a <see cref="NewTaskRequest"/>.</summary>
public sealed class NewTaskAssignee
{
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("attention")]
    public bool Attention { get; set; }
}

/// <summary>
/// One time-log entry on a task — body of <c>POST /api/portal/taskLog/add</c> and
/// <c>POST /api/portal/taskLog/update</c>; <see cref="LogId"/> is the id
/// <c>DELETE /api/portal/taskLog/{logId}</c> takes.
/// </summary>
public sealed class TaskLogRequest
{
    /// <summary>0 for a new entry; the server assigns it.</summary>
    [JsonPropertyName("log_id")]
    public long LogId { get; set; }
}

/// <summary>
/// One assignee record on a task (a staff member or a client), as returned by
/// <c>POST /api/portal/taskAssignee/addStaff</c> and <c>/taskAssignee/addClient</c>.
/// <see cref="AssigneeId"/> is the record id <c>DELETE /api/portal/taskAssignee/{assigneeId}</c>
/// takes — not the user or client id.
/// </summary>
public sealed class PortalAssignee
{
    [JsonPropertyName("assignee_id")]
    public long AssigneeId { get; set; }

    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    /// <summary>The staff member's id; 0 on a client record.</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    /// <summary>The client's id; 0 on a staff record.</summary>
    [JsonPropertyName("client_id")]
    public int ClientId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>The staff member who leads the task.</summary>
    [JsonPropertyName("is_leader")]
    public bool IsLeader { get; set; }

    /// <summary>One- or two-letter initials for the avatar.</summary>
    [JsonIgnore]
    public string Initials
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Name)) return "?";
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(parts.Take(2).Select(p => p.Substring(0, 1))).ToUpperInvariant();
        }
    }
}

/// <summary>
/// A file attached to a project (group) and task — rows of
/// <c>GET /api/portal/task/{taskId}/files</c> and the result of the multipart
/// <c>POST /api/portal/taskFile/upload</c>. <see cref="FileId"/> is the id
/// <c>GET /api/portal/groupFile/{fileId}/download</c> and
/// <c>DELETE /api/portal/groupFile/{fileId}</c> take.
/// </summary>
public sealed class PortalGroupFile
{
    [JsonPropertyName("file_id")]
    public int FileId { get; set; }

    [JsonPropertyName("group_id")]
    public int GroupId { get; set; }

    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    /// <summary>Who uploaded it.</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; }

    /// <summary>Size in bytes.</summary>
    [JsonPropertyName("file_size")]
    public long FileSize { get; set; }

    [JsonPropertyName("upload_date")]
    public DateTimeOffset UploadDate { get; set; }

    /// <summary>e.g. "512 bytes", "12.5 KB", "3.1 MB".</summary>
    [JsonIgnore]
    public string SizeText => FileSize switch
    {
        < 1024 => $"{FileSize} bytes",
        < 1024 * 1024 => $"{FileSize / 1024.0:0.#} KB",
        _ => $"{FileSize / (1024.0 * 1024.0):0.#} MB",
    };
}

/// <summary>
/// Body of <c>POST /api/portal/taskFile/notify</c> — tells the task's people that a file was
/// uploaded (a separate call after the upload itself).
/// </summary>
public sealed class FileUploadNotification
{
    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    [JsonPropertyName("file_id")]
    public int FileId { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; }

    /// <summary>The uploader.</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }
}

/// <summary>
/// Body of <c>POST /api/portal/tickets/lookup</c> (open tickets) and
/// <c>POST /api/portal/tickets/completed</c> (completed tickets).
/// </summary>
public sealed class TicketRequest
{
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    /// <summary>The user looking tickets up.</summary>
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    /// <summary>Status keys to list; empty = every open status. Open lookup only.</summary>
    [JsonPropertyName("statuses")]
    public List<string> Statuses { get; set; } = new();

    /// <summary>0 = every customer.</summary>
    [JsonPropertyName("company_id")]
    public int CompanyId { get; set; }

    /// <summary>Part of an assigned team member's name.</summary>
    [JsonPropertyName("team_member")]
    public string TeamMember { get; set; }

    /// <summary>Searched in the ticket's number, title, description and customer.</summary>
    [JsonPropertyName("keyword")]
    public string Keyword { get; set; }

    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = new();

    /// <summary>Every tag must be on the ticket (else any one).</summary>
    [JsonPropertyName("match_all_tags")]
    public bool MatchAllTags { get; set; }

    /// <summary>Creation day range, both days included.</summary>
    [JsonPropertyName("created_from")]
    public DateTimeOffset? CreatedFrom { get; set; }

    [JsonPropertyName("created_to")]
    public DateTimeOffset? CreatedTo { get; set; }

    /// <summary>Completion day range, both days included.</summary>
    [JsonPropertyName("completed_from")]
    public DateTimeOffset? CompletedFrom { get; set; }

    [JsonPropertyName("completed_to")]
    public DateTimeOffset? CompletedTo { get; set; }
}

/// <summary>
/// One service (billing activity) of the account — rows of
/// <c>GET /api/portal/services/active</c>.
/// </summary>
public sealed class PortalService
{
    [JsonPropertyName("service_id")]
    public int ServiceId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>Whether time can be logged against it.</summary>
    [JsonPropertyName("loggable")]
    public bool Loggable { get; set; }
}

/// <summary>Result of <c>POST /api/portal/ai/transcribe</c> (body <c>{audio, mimeType}</c>).</summary>
public sealed class TranscriptionOutcome
{
}

/// <summary>
/// A running work timer (work in progress). Returned by
/// <c>POST /api/portal/workInProgress/start</c>, body and result of
/// <c>POST /api/portal/workInProgress/startBreak</c> / <c>/stopBreak</c>, rows of
/// <c>GET /api/portal/workInProgress/account</c>, and the <c>progress</c> member of
/// <c>GET /api/portal/workInProgress/current</c>. <see cref="ProgressId"/> is the id
/// <c>POST /api/portal/workInProgress/{progressId}/cancel</c> takes.
/// </summary>
public sealed class PortalWorkInProgress
{
    [JsonPropertyName("progress_id")]
    public Guid ProgressId { get; set; }

    [JsonPropertyName("task_id")]
    public long TaskId { get; set; }

    /// <summary>The task's title.</summary>
    [JsonPropertyName("task")]
    public string Title { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string UserName { get; set; }

    /// <summary>When the timer was started.</summary>
    [JsonPropertyName("start_date")]
    public DateTimeOffset StartDate { get; set; }

    /// <summary>The work time so far, e.g. "1h 05m".</summary>
    [JsonIgnore]
    public string Status => $"{(int)(DateTimeOffset.Now - StartDate).TotalHours}h {(DateTimeOffset.Now - StartDate).Minutes:00}m";
}

/// <summary>
/// Body of <c>POST /api/portal/workInProgress/complete</c> — stops a work timer and logs its time.
/// </summary>
public sealed class ProgressCompleteRequest
{
}
