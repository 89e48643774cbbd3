using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// An AI chat thread — rows of <c>GET /api/portal/aiThreads/user</c>, the result of
/// <c>POST /api/portal/aiThread/history</c>, and body and result of
/// <c>POST /api/portal/aiThread/add</c> / <c>/aiThread/update</c>.
/// </summary>
public sealed class PortalAiThread
{
    [JsonPropertyName("thread_id")]
    public Guid ThreadId { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>AI Studio threads have a module starting "thread_"; other AI requests do not.</summary>
    [JsonPropertyName("module")]
    public string Module { get; set; }

    [JsonPropertyName("staff_id")]
    public int StaffId { get; set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    /// <summary>"ACTIVE" or "ARCHIVED".</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    /// <summary>The thread's questions with their answers, as the history route returns them.</summary>
    [JsonPropertyName("requests")]
    public List<PortalAiThreadRequest> Requests { get; set; } = new();
}

/// <summary>One question in an AI thread and its answer (<see cref="Outcome"/>, empty while pending).</summary>
public sealed class PortalAiThreadRequest
{
    [JsonPropertyName("prompt")]
    public string Prompt { get; set; }

    [JsonPropertyName("outcome")]
    public string Outcome { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    [JsonPropertyName("complete_date")]
    public DateTimeOffset CompleteDate { get; set; }
}

/// <summary>
/// A queued AI request — the result of <c>POST /api/portal/aiJob/add</c>, rows of
/// <c>GET /api/portal/aiJobs/scheduled</c>, body and result of
/// <c>POST /api/portal/aiJob/reschedule</c>. <see cref="JobId"/> is the id
/// <c>POST /api/portal/aiJob/{jobId}/cancel</c> takes.
/// </summary>
public sealed class PortalAiThreadJob
{
    [JsonPropertyName("job_id")]
    public Guid JobId { get; set; }

    /// <summary>The scheduled question.</summary>
    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("schedule_date")]
    public DateTimeOffset ScheduleDate { get; set; }
}

/// <summary>
/// Body of <c>POST /api/portal/ai/knowledgeQuery</c> (answered at once) and
/// <c>POST /api/portal/aiJob/add</c> (queued as a job).
/// </summary>
public sealed class AiQueryRequest
{
    [JsonPropertyName("ai_engine")]
    public string AiEngine { get; set; }

    [JsonPropertyName("query")]
    public string Query { get; set; }

    [JsonPropertyName("module")]
    public string Module { get; set; }

    [JsonPropertyName("thread_module")]
    public string ThreadModule { get; set; }

    /// <summary><see cref="Guid.Empty"/> starts a new thread; the answers carry its id.</summary>
    [JsonPropertyName("thread_id")]
    public Guid ThreadId { get; set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("instructions")]
    public string Instructions { get; set; }

    [JsonPropertyName("response_style")]
    public string ResponseStyle { get; set; }

    [JsonPropertyName("use_notes")]
    public bool UseNotes { get; set; }

    [JsonPropertyName("use_tasks")]
    public bool UseTasks { get; set; }

    [JsonPropertyName("use_knowledge")]
    public bool UseKnowledge { get; set; }

    [JsonPropertyName("use_log_activity")]
    public bool UseLogActivity { get; set; }

    [JsonPropertyName("include_costs")]
    public bool IncludeCosts { get; set; }

    [JsonPropertyName("include_time_logs")]
    public bool IncludeTimeLogs { get; set; }

    [JsonPropertyName("log_start")]
    public DateTimeOffset LogStart { get; set; }

    [JsonPropertyName("log_end")]
    public DateTimeOffset LogEnd { get; set; }

    /// <summary>"allnotes", "notebook" or "range".</summary>
    [JsonPropertyName("note_type")]
    public string NoteType { get; set; }

    [JsonPropertyName("notebooks")]
    public List<Guid> Notebooks { get; set; } = new();

    /// <summary>When a job queued through <c>aiJob/add</c> runs.</summary>
    [JsonPropertyName("schedule_date")]
    public DateTimeOffset ScheduleDate { get; set; }
}

/// <summary>One answer item — rows of <c>POST /api/portal/ai/knowledgeQuery</c>.</summary>
public sealed class AiQueryResponse
{
    /// <summary>"ai" for the model's answer.</summary>
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("date")]
    public DateTimeOffset Date { get; set; }

    [JsonPropertyName("thread_id")]
    public Guid ThreadId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/aiThread/history</c> — which thread's history to load.</summary>
public sealed class AiThreadLookupRequest
{
    [JsonPropertyName("module")]
    public string Module { get; set; }

    /// <summary>How far back to look, as a negative day count.</summary>
    [JsonPropertyName("days")]
    public int Days { get; set; }

    [JsonPropertyName("thread_id")]
    public Guid ThreadId { get; set; }
}

/// <summary>
/// One media catalog item — rows of <c>GET /api/portal/mediaCatalog/list</c>, the result of the
/// multipart <c>POST /api/portal/mediaItem/upload</c>, body and result of
/// <c>POST /api/portal/mediaItem/update</c>. <see cref="MediaId"/> is the id
/// <c>DELETE /api/portal/mediaItem/{mediaId}</c> takes.
/// </summary>
public sealed class PortalMediaCatalogItem
{
    [JsonPropertyName("media_id")]
    public Guid MediaId { get; set; }

    [JsonPropertyName("title")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string Summary { get; set; }

    /// <summary>Whether the item feeds the knowledge context of AI queries.</summary>
    [JsonPropertyName("ai_enabled")]
    public bool UseAi { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; }

    [JsonPropertyName("create_date")]
    public DateTimeOffset CreateDate { get; set; }

    /// <summary>File name and upload date for the catalog row.</summary>
    [JsonIgnore]
    public string Details => $"{FileName} · {CreateDate.ToLocalTime():MM/dd/yyyy}";
}
