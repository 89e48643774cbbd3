using System;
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
}

/// <summary>
/// Body of <c>POST /api/portal/ai/knowledgeQuery</c> (answered at once) and
/// <c>POST /api/portal/aiJob/add</c> (queued as a job).
/// </summary>
public sealed class AiQueryRequest
{
}

/// <summary>One answer item — rows of <c>POST /api/portal/ai/knowledgeQuery</c>.</summary>
public sealed class AiQueryResponse
{
}

/// <summary>Body of <c>POST /api/portal/aiThread/history</c> — which thread's history to load.</summary>
public sealed class AiThreadLookupRequest
{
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
}
