using System;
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
}

/// <summary>Request body for <c>POST /api/portal/task/add</c> — a new task or ticket.</summary>
public sealed class NewTaskRequest
{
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
}

/// <summary>
/// Body of <c>POST /api/portal/taskFile/notify</c> — tells the task's people that a file was
/// uploaded (a separate call after the upload itself).
/// </summary>
public sealed class FileUploadNotification
{
}

/// <summary>
/// Body of <c>POST /api/portal/tickets/lookup</c> (open tickets) and
/// <c>POST /api/portal/tickets/completed</c> (completed tickets).
/// </summary>
public sealed class TicketRequest
{
}

/// <summary>
/// One service (billing activity) of the account — rows of
/// <c>GET /api/portal/services/active</c>.
/// </summary>
public sealed class PortalService
{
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
}

/// <summary>
/// Body of <c>POST /api/portal/workInProgress/complete</c> — stops a work timer and logs its time.
/// </summary>
public sealed class ProgressCompleteRequest
{
}
