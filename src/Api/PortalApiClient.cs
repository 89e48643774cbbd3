/*
 * Maps every portal operation of IPortalApi onto a relative HTTP route under api/portal/ and turns
 * each answer into the result shape the caller expects. Most public methods only build a URL with
 * Url, putting scalars in the query and DTOs in the body, and then hand it to one helper. Every
 * helper sends through SendAsync or SendContentAsync, which read SessionToken at send time and
 * attach it as a bearer header. The helper chosen decides how a status becomes a result.
 * ListAsync, ReadAsync, OkAsync, PostIdAsync, MessageAsync and UploadAsync each apply one
 * convention from the class remarks, and ReadJsonAsync, ReadMessageAsync and EnsureSuccessAsync
 * read bodies and raise errors for them. The shared JsonOptions drive both request serialization
 * and response parsing, and every response is disposed by the method that sent it.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.Api;

/// <summary>
/// <see cref="IPortalApi"/> over <see cref="HttpClient"/> and System.Text.Json. Routes are
/// relative to the client's <see cref="HttpClient.BaseAddress"/> (set by the caller; a base with a
/// path must end in '/') and all sit under <c>api/portal/</c>.
/// </summary>
/// <remarks>
/// Result conventions, the same for every member:
/// <list type="bullet">
/// <item>Lists: empty on 404 or an empty/<c>null</c> body; any other non-success status throws.</item>
/// <item><c>bool</c>: whether the portal answered with a success status.</item>
/// <item><c>string</c>: the portal's message — <c>null</c> means success. A success answer with a
/// non-blank message, or any non-success answer, returns that message (a fallback naming the status
/// when the body has none).</item>
/// <item>Nullable results (<c>int?</c>, <c>T?</c>): <c>null</c> on any non-success status or an
/// empty body.</item>
/// <item>Other results: any non-success status throws <see cref="HttpRequestException"/> carrying
/// the status code; an empty body gives <c>null</c>, which callers check.</item>
/// </list>
/// Transport failures (no answer at all) always throw, so callers can tell "offline" from "refused".
/// Scalar arguments travel in the query string; DTOs travel as the JSON body.
/// </remarks>
public sealed class PortalApiClient : IPortalApi
{
    /// <summary>
    /// Every route passes through Url, which prepends this relative prefix with no leading slash,
    /// so it resolves under the BaseAddress path instead of replacing it. For example, a base whose
    /// path is /v1/ plus api/portal/task/5 resolves to /v1/api/portal/task/5; a leading '/' here
    /// would drop the /v1/.
    /// </summary>
    private const string Prefix = "api/portal/";

    /// <summary>
    /// Web defaults (camelCase for undeclared names, numbers readable from strings),
    /// case-insensitive; each DTO's <see cref="JsonPropertyNameAttribute"/> wins over the policy.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Takes an HttpClient whose lifetime stays with the caller. The class stores it, never
    /// disposes it, and relies on its BaseAddress to resolve the relative routes.
    /// </summary>
    public PortalApiClient(HttpClient http)
    {
        // Rejecting null here lets every later request use Http without checking it again.
        ArgumentNullException.ThrowIfNull(http);
        Http = http;
    }

    /// <summary>The underlying client; the sign-in service uses it for the auth routes.</summary>
    public HttpClient Http { get; }

    /// <summary>
    /// Sent as <c>Authorization: Bearer &lt;token&gt;</c> on every request; read per request, so a
    /// change takes effect on the next call. Null or empty sends no Authorization header.
    /// </summary>
    public string? SessionToken { get; set; }

    // ---------------- Tasks ----------------

    public Task<IReadOnlyList<PortalTask>> GetMyPendingTasksAsync(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<PortalTask>(Url($"tasks/pending", ("userId", userId), ("accountId", accountId)), ct);

    public Task<IReadOnlyList<PortalTask>> GetAccountTasksAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalTask>(Url($"tasks/account", ("accountId", accountId)), ct);

    public Task<IReadOnlyList<PortalTask>> GetPinnedTasksAsync(long accountId, int userId, CancellationToken ct = default)
        => GetListAsync<PortalTask>(Url($"tasks/pinned", ("accountId", accountId), ("userId", userId)), ct);

    public Task<IReadOnlyList<PortalTask>> LookupTicketsAsync(TicketRequest request, CancellationToken ct = default)
        => PostListAsync<PortalTask>(Url($"tickets/lookup"), request, ct);

    public Task<IReadOnlyList<PortalProject>> GetActiveProjectsAsync(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<PortalProject>(Url($"projects/active", ("userId", userId), ("accountId", accountId)), ct);

    public Task<IReadOnlyList<PortalTask>> GetGroupTasksAsync(int groupId, CancellationToken ct = default)
        => GetListAsync<PortalTask>(Url($"project/{groupId}/tasks"), ct);

    public Task<IReadOnlyList<PortalAccountUser>> GetAccountUsersAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalAccountUser>(Url($"account/{accountId}/users"), ct);

    /// <summary>
    /// The '!' only silences the nullable warning. An empty body or a JSON null still yields null
    /// at run time, and any non-success status throws from EnsureSuccessAsync with the status code.
    /// </summary>
    public async Task<PlatformAccount> GetAccountDetailAsync(long accountId, CancellationToken ct = default)
        => (await GetAsync<PlatformAccount>(Url($"account/{accountId}"), ct).ConfigureAwait(false))!;

    /// <summary>
    /// The whole task goes as the JSON body, serialized by its runtime type with JsonOptions, and
    /// the portal's copy of the task comes back. A failure status throws rather than handing back
    /// the input.
    /// </summary>
    public async Task<PortalTask> UpdateTaskAsync(PortalTask task, CancellationToken ct = default)
        => (await PostAsync<PortalTask>(Url($"task/update"), task, ct).ConfigureAwait(false))!;

    public Task<IReadOnlyList<PortalComment>> GetTaskCommentsAsync(long taskId, CancellationToken ct = default)
        => GetListAsync<PortalComment>(Url($"task/{taskId}/comments"), ct);

    /// <summary>
    /// Both ids ride in the query and the POST has no content, so no Content-Type is sent. For
    /// example, task 12 and user 3 give taskAssignee/addStaff?taskId=12&amp;userId=3.
    /// </summary>
    public async Task<PortalAssignee> AddTaskStaffAssigneeAsync(long taskId, int userId, CancellationToken ct = default)
        => (await PostAsync<PortalAssignee>(Url($"taskAssignee/addStaff", ("taskId", taskId), ("userId", userId)), null, ct).ConfigureAwait(false))!;

    public async Task<PortalAssignee> AddTaskClientAssigneeAsync(long taskId, int clientId, CancellationToken ct = default)
        => (await PostAsync<PortalAssignee>(Url($"taskAssignee/addClient", ("taskId", taskId), ("clientId", clientId)), null, ct).ConfigureAwait(false))!;

    /// <summary>
    /// Delete results reflect only the status and the body is never read. A 404 and a 500 both come
    /// back false, while a lost connection throws.
    /// </summary>
    public Task<bool> RemoveTaskAssigneeAsync(long assigneeId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"taskAssignee/{assigneeId}"), ct);

    public async Task<PortalTask> GetTaskAsync(long taskId, CancellationToken ct = default)
        => (await GetAsync<PortalTask>(Url($"task/{taskId}"), ct).ConfigureAwait(false))!;

    public Task<bool> AddTaskLogAsync(TaskLogRequest log, CancellationToken ct = default)
        => PostOkAsync(Url($"taskLog/add"), log, ct);

    public Task<bool> UpdateTaskLogAsync(TaskLogRequest log, CancellationToken ct = default)
        => PostOkAsync(Url($"taskLog/update"), log, ct);

    public Task<bool> DeleteTaskLogAsync(long logId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"taskLog/{logId}"), ct);

    /// <summary>
    /// The camelCase policy leaves the anonymous body's names unchanged, so the JSON is {"audio":
    /// ..., "mimeType": ...}, with the base64 text as one JSON string.
    /// </summary>
    public async Task<TranscriptionOutcome> TranscribeAudioAsync(string audioBase64, string mimeType, CancellationToken ct = default)
        => (await PostAsync<TranscriptionOutcome>(Url($"ai/transcribe"), new { audio = audioBase64, mimeType }, ct).ConfigureAwait(false))!;

    /// <summary>
    /// The snake_case names go out as they stand, because the camelCase policy only lowers a
    /// leading capital. The result is true on any success status and the body is ignored.
    /// </summary>
    public Task<bool> AiTaskLogAsync(long accountId, int userId, string text, long taskId, CancellationToken ct = default)
        => PostOkAsync(Url($"taskLog/ai"), new { account_id = accountId, user_id = userId, task_id = taskId, text }, ct);

    // ---------------- Notes ----------------

    /// <summary>
    /// The PortalNote route is <c>notes/{bookId}/list</c>; the empty GUID asks for every note of
    /// the signed-in user, whatever its notebook (the page filters by notebook itself).
    /// </summary>
    public Task<IReadOnlyList<PortalNote>> GetMyNotesAsync(CancellationToken ct = default)
        => GetListAsync<PortalNote>(Url($"notes/{Guid.Empty}/list"), ct);

    public async Task<PortalNote> GetNoteAsync(Guid noteId, CancellationToken ct = default)
        => (await GetAsync<PortalNote>(Url($"note/{noteId}"), ct).ConfigureAwait(false))!;

    public async Task<PortalNote> AddNoteAsync(PortalNote note, CancellationToken ct = default)
        => (await PostAsync<PortalNote>(Url($"note/add"), note, ct).ConfigureAwait(false))!;

    /// <summary>
    /// AddNoteAsync returns the stored note and throws on failure. This method reports only whether
    /// the status was a success, so a refused update comes back false.
    /// </summary>
    public Task<bool> UpdateNoteAsync(PortalNote note, CancellationToken ct = default)
        => PostOkAsync(Url($"note/update"), note, ct);

    public Task<IReadOnlyList<PortalNoteRevision>> GetNoteRevisionsAsync(Guid noteId, CancellationToken ct = default)
        => GetListAsync<PortalNoteRevision>(Url($"note/{noteId}/revisions"), ct);

    // ---------------- Companies / clients ----------------

    public Task<IReadOnlyList<PortalClient>> GetClientsByCompanyAsync(int companyId, CancellationToken ct = default)
        => GetListAsync<PortalClient>(Url($"customer/{companyId}/clients"), ct);

    /// <summary>
    /// Returns the new id only when the portal answers success with a positive number. A failure
    /// status, a non-numeric body, an empty body and an id of 0 all give null, so callers cannot
    /// tell these cases apart.
    /// </summary>
    public Task<int?> AddClientAsync(AddClientRequest request, CancellationToken ct = default)
        => PostIdAsync(Url($"client/add"), request, ct);

    /// <summary>
    /// The two scalars are wrapped into the request DTO, so they travel as a JSON body rather than
    /// in the query as most scalar arguments here do.
    /// </summary>
    public Task<bool> SetClientActiveAsync(int clientId, bool isActive, CancellationToken ct = default)
        => PostOkAsync(Url($"client/updateActive"), new UpdateClientActiveRequest { ClientId = clientId, IsActive = isActive }, ct);

    /// <summary>
    /// Returns the company's tasks filtered by userId in the query. A 404 reads as an empty list,
    /// the same as a company with no tasks.
    /// </summary>
    public Task<IReadOnlyList<PortalTask>> GetCompanyTasksAsync(int companyId, int userId, CancellationToken ct = default)
        => GetListAsync<PortalTask>(Url($"customer/{companyId}/tasks", ("userId", userId)), ct);

    // ---------------- Insights hours ----------------

    public Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByPersonAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<InsightsHoursRow>(Url($"insights/hoursByPerson", ("userId", userId), ("accountId", accountId), ("start", start), ("end", end)), ct);

    /// <summary>
    /// Dates pass through Format's DateTime arm, which sits ahead of the IFormattable fallback, so
    /// they come out in round-trip form. A Utc value ends in Z, a Local one carries the machine's
    /// offset and an Unspecified one carries none. Escaping then turns the colons into %3A and a
    /// '+' offset into %2B, so the plus is not decoded back as a space.
    /// </summary>
    public Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByActivityAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<InsightsHoursRow>(Url($"insights/hoursByActivity", ("userId", userId), ("accountId", accountId), ("start", start), ("end", end)), ct);

    public Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByProjectAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<InsightsHoursRow>(Url($"insights/hoursByProject", ("userId", userId), ("accountId", accountId), ("start", start), ("end", end)), ct);

    /// <summary>
    /// Same query shape as the three siblings above; only the route segment differs, so a change to
    /// the range parameters has to be made in all four.
    /// </summary>
    public Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByAccountAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<InsightsHoursRow>(Url($"insights/hoursByAccount", ("userId", userId), ("accountId", accountId), ("start", start), ("end", end)), ct);

    // ---------------- Customers ----------------

    public Task<IReadOnlyList<PortalCustomer>> ListCustomersAsync(int userId, int accountId, CancellationToken ct = default)
        => GetListAsync<PortalCustomer>(Url($"customers/list", ("userId", userId), ("accountId", accountId)), ct);

    public async Task<PortalCustomer> GetCustomerAsync(int companyId, CancellationToken ct = default)
        => (await GetAsync<PortalCustomer>(Url($"customer/{companyId}"), ct).ConfigureAwait(false))!;

    /// <summary>
    /// Follows PostIdAsync's rules: the DTO is the body, and only a success answer with a positive
    /// numeric body yields an id.
    /// </summary>
    public Task<int?> AddCustomerAsync(PortalCustomer customer, CancellationToken ct = default)
        => PostIdAsync(Url($"customer/add"), customer, ct);

    // Null means success (the portal's message convention), hence the '!' on a Task<string>.
    public async Task<string> UpdateCustomerAsync(PortalCustomer customer, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"customer/update"), customer, ct).ConfigureAwait(false))!;

    // ---------------- AI chat ----------------

    public Task<IReadOnlyList<PortalAiThread>> GetAiThreadsByUserAsync(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<PortalAiThread>(Url($"aiThreads/user", ("userId", userId), ("accountId", accountId)), ct);

    /// <summary>
    /// A POST carrying the lookup DTO. Any non-success status throws with the code, and the
    /// portal's message, when the body has one, is appended to the exception text.
    /// </summary>
    public async Task<PortalAiThread> GetAiThreadHistoryAsync(AiThreadLookupRequest request, CancellationToken ct = default)
        => (await PostAsync<PortalAiThread>(Url($"aiThread/history"), request, ct).ConfigureAwait(false))!;

    public async Task<PortalAiThread> AddAiThreadAsync(PortalAiThread thread, CancellationToken ct = default)
        => (await PostAsync<PortalAiThread>(Url($"aiThread/add"), thread, ct).ConfigureAwait(false))!;

    public async Task<PortalAiThread> UpdateAiThreadAsync(PortalAiThread thread, CancellationToken ct = default)
        => (await PostAsync<PortalAiThread>(Url($"aiThread/update"), thread, ct).ConfigureAwait(false))!;

    /// <summary>
    /// A POST whose answer is still read as a list. A 404, an empty body or a JSON null gives an
    /// empty list, and other failures throw.
    /// </summary>
    public Task<IReadOnlyList<AiQueryResponse>> AiKnowledgeQueryAsync(AiQueryRequest request, CancellationToken ct = default)
        => PostListAsync<AiQueryResponse>(Url($"ai/knowledgeQuery"), request, ct);

    public async Task<PortalAiThreadJob> AddAiJobAsync(AiQueryRequest request, CancellationToken ct = default)
        => (await PostAsync<PortalAiThreadJob>(Url($"aiJob/add"), request, ct).ConfigureAwait(false))!;

    public Task<IReadOnlyList<PortalAiThreadJob>> GetScheduledAiJobsAsync(long accountId, int userId, CancellationToken ct = default)
        => GetListAsync<PortalAiThreadJob>(Url($"aiJobs/scheduled", ("accountId", accountId), ("userId", userId)), ct);

    /// <summary>
    /// The job id is written into the path in Guid's default hyphenated form. The POST carries no
    /// content and the result reflects only the status.
    /// </summary>
    public Task<bool> CancelAiJobAsync(Guid jobId, CancellationToken ct = default)
        => PostOkAsync(Url($"aiJob/{jobId}/cancel"), null, ct);

    public async Task<PortalAiThreadJob> RescheduleAiJobAsync(PortalAiThreadJob job, CancellationToken ct = default)
        => (await PostAsync<PortalAiThreadJob>(Url($"aiJob/reschedule"), job, ct).ConfigureAwait(false))!;

    // ---------------- Time clock ----------------

    public Task<TimeClockEntry?> GetLastPunchAsync(int userId, long accountId, string type, CancellationToken ct = default)
        => GetOrNullAsync<TimeClockEntry>(Url($"timeClock/last", ("userId", userId), ("accountId", accountId), ("type", type)), ct);

    /// <summary>
    /// GetLastPunchAsync turns any failure into null, but a refused punch here throws
    /// HttpRequestException with the status code, so callers handle the refusal through the
    /// exception.
    /// </summary>
    public async Task<TimeClockEntry> ClockPunchAsync(TimeClockPunchRequest request, CancellationToken ct = default)
        => (await PostAsync<TimeClockEntry>(Url($"timeClock/punch"), request, ct).ConfigureAwait(false))!;

    // ---------------- Media catalog ----------------

    public Task<IReadOnlyList<PortalMediaCatalogItem>> GetMediaCatalogAsync(CancellationToken ct = default)
        => GetListAsync<PortalMediaCatalogItem>(Url($"mediaCatalog/list"), ct);

    public async Task<PortalMediaCatalogItem> UpdateMediaCatalogAsync(PortalMediaCatalogItem item, CancellationToken ct = default)
        => (await PostAsync<PortalMediaCatalogItem>(Url($"mediaItem/update"), item, ct).ConfigureAwait(false))!;

    public Task<bool> RemoveMediaCatalogAsync(Guid mediaId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"mediaItem/{mediaId}"), ct);

    /// <summary>
    /// The file at filePath is opened while the request is being built, so a missing or locked file
    /// throws from File.OpenRead before anything is sent.
    /// </summary>
    public async Task<PortalMediaCatalogItem> UploadMediaCatalogAsync(string filePath, string title, string description, bool aiEnabled, CancellationToken ct = default)
    {
        // A null title or description is sent as an empty field, so every StringContent gets a
        // string. aiEnabled goes through Format as lowercase true or false.
        var fields = new (string, string)[] { ("title", title ?? string.Empty), ("description", description ?? string.Empty), ("ai_enabled", Format(aiEnabled)) };
        return (await UploadAsync<PortalMediaCatalogItem>(Url($"mediaItem/upload"), fields, filePath, ct).ConfigureAwait(false))!;
    }

    // ---------------- Rooms ----------------

    public Task<IReadOnlyList<PortalRoom>> GetRoomsByAccountAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalRoom>(Url($"rooms/account", ("accountId", accountId)), ct);

    /// <summary>
    /// Gives null on any non-success status, not only 404, so a missing room and a refused or
    /// failed lookup look the same to the caller; a lost connection still throws.
    /// </summary>
    public Task<PortalRoom?> GetRoomDetailAsync(int roomId, CancellationToken ct = default)
        => GetOrNullAsync<PortalRoom>(Url($"room/{roomId}"), ct);

    public Task<bool> AddRoomAsync(PortalRoomCreate room, CancellationToken ct = default)
        => PostOkAsync(Url($"room/add"), room, ct);

    public Task<bool> UpdateRoomAsync(PortalRoom room, CancellationToken ct = default)
        => PostOkAsync(Url($"room/update"), room, ct);

    public Task<IReadOnlyList<PortalRoomChat>> GetRoomMessagesAsync(int roomId, CancellationToken ct = default)
        => GetListAsync<PortalRoomChat>(Url($"room/{roomId}/messages"), ct);

    public async Task<PortalRoomChat> AddRoomMessageAsync(PortalRoomChatPost message, CancellationToken ct = default)
        => (await PostAsync<PortalRoomChat>(Url($"roomMessage/add"), message, ct).ConfigureAwait(false))!;

    public Task<bool> UpdateRoomMessageAsync(PortalRoomChat message, CancellationToken ct = default)
        => PostOkAsync(Url($"roomMessage/update"), message, ct);

    public Task<bool> RemoveRoomMessageAsync(Guid chatId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"roomMessage/{chatId}"), ct);

    public Task<bool> AddRoomUserAsync(PortalRoomUserAdd user, CancellationToken ct = default)
        => PostOkAsync(Url($"roomUser/add"), user, ct);

    public Task<bool> UpdateRoomUserAsync(PortalRoomUser user, CancellationToken ct = default)
        => PostOkAsync(Url($"roomUser/update"), user, ct);

    public Task<bool> RemoveRoomUserAsync(long roomUserId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"roomUser/{roomUserId}"), ct);

    // ---------------- Tasks: create / delete, services ----------------

    public async Task<PortalTask> AddTaskAsync(NewTaskRequest request, CancellationToken ct = default)
        => (await PostAsync<PortalTask>(Url($"task/add"), request, ct).ConfigureAwait(false))!;

    public Task<bool> DeleteTaskAsync(long taskId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"task/{taskId}"), ct);

    public Task<IReadOnlyList<PortalService>> GetActiveServicesAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalService>(Url($"services/active", ("accountId", accountId)), ct);

    public Task<IReadOnlyList<PortalCustomer>> GetUserCompaniesAsync(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<PortalCustomer>(Url($"customers/user", ("userId", userId), ("accountId", accountId)), ct);

    // ---------------- Task comments CRUD ----------------

    public async Task<PortalComment> AddTaskCommentAsync(PortalComment comment, CancellationToken ct = default)
        => (await PostAsync<PortalComment>(Url($"taskComment/add"), comment, ct).ConfigureAwait(false))!;

    public async Task<PortalComment> UpdateTaskCommentAsync(PortalComment comment, CancellationToken ct = default)
        => (await PostAsync<PortalComment>(Url($"taskComment/update"), comment, ct).ConfigureAwait(false))!;

    public Task<bool> RemoveTaskCommentAsync(Guid commentId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"taskComment/{commentId}"), ct);

    // ---------------- Task/group files ----------------

    public Task<IReadOnlyList<PortalGroupFile>> GetTaskFilesAsync(long taskId, CancellationToken ct = default)
        => GetListAsync<PortalGroupFile>(Url($"task/{taskId}/files"), ct);

    public async Task<PortalGroupFile> UploadTaskFileAsync(int groupId, long taskId, int userId, string filePath, CancellationToken ct = default)
    {
        // The three ids become form fields formatted invariantly. Their snake_case names are
        // written as given, because no JSON naming policy applies to multipart fields.
        var fields = new (string, string)[] { ("group_id", Format(groupId)), ("task_id", Format(taskId)), ("user_id", Format(userId)) };
        return (await UploadAsync<PortalGroupFile>(Url($"taskFile/upload"), fields, filePath, ct).ConfigureAwait(false))!;
    }

    public Task<bool> NotifyTaskFileUploadAsync(FileUploadNotification notification, CancellationToken ct = default)
        => PostOkAsync(Url($"taskFile/notify"), notification, ct);

    /// <summary>
    /// The body goes straight into destination without being buffered first, which the
    /// ResponseHeadersRead option in SendContentAsync allows. A non-success status returns false
    /// without writing anything.
    /// </summary>
    public async Task<bool> DownloadGroupFileAsync(int fileId, string fileName, Stream destination, CancellationToken ct = default)
    {
        // Checked first so that a null stream fails before any request is sent.
        ArgumentNullException.ThrowIfNull(destination);
        // fileName travels escaped in the query; a null fileName drops the parameter entirely.
        using var response = await SendAsync(HttpMethod.Get, Url($"groupFile/{fileId}/download", ("fileName", fileName)), null, ct).ConfigureAwait(false);
        // The body of a failure answer is neither read nor written, so destination stays
        // untouched.
        if (!response.IsSuccessStatusCode) return false;
        await using var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        // If the copy fails part way, the exception propagates and destination keeps the bytes
        // already written; the method neither rewinds nor truncates it.
        await source.CopyToAsync(destination, ct).ConfigureAwait(false);
        return true;
    }

    public Task<bool> DeleteGroupFileAsync(int fileId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"groupFile/{fileId}"), ct);

    // ---------------- Work in progress (timer) ----------------

    /// <summary>
    /// Reads <c>{ "active": bool, "progress": PortalWorkInProgress | null }</c>. Progress is never
    /// null: an absent one (no timer, 404 or an empty body) comes back as an empty object with
    /// Active false.
    /// </summary>
    public async Task<(bool Active, PortalWorkInProgress Progress)> GetWorkInProgressAsync(int userId, CancellationToken ct = default)
    {
        // GetOrNullAsync maps every non-success status, not only 404, to null, and does the same
        // for an empty body or a JSON null.
        var state = await GetOrNullAsync<WorkInProgressState>(Url($"workInProgress/current", ("userId", userId)), ct).ConfigureAwait(false);
        // Active falls back to false only when state itself is missing. A body of {"active": true,
        // "progress": null} gives (true, empty progress), so callers can see Active true alongside
        // an empty object.
        return (state?.Active ?? false, state?.Progress ?? new PortalWorkInProgress());
    }

    /// <summary>
    /// startDate is sent in round-trip form with its offset, which escaping turns into something
    /// like %2B02%3A00, so the portal receives the exact instant. The POST itself has no content.
    /// </summary>
    public async Task<PortalWorkInProgress> StartWorkProgressAsync(long taskId, int userId, DateTimeOffset startDate, CancellationToken ct = default)
        => (await PostAsync<PortalWorkInProgress>(Url($"workInProgress/start", ("taskId", taskId), ("userId", userId), ("startDate", startDate)), null, ct).ConfigureAwait(false))!;

    /// <summary>
    /// The whole progress record goes as the body and the portal's updated record comes back; a
    /// non-success status throws.
    /// </summary>
    public async Task<PortalWorkInProgress> StartWorkBreakAsync(PortalWorkInProgress progress, CancellationToken ct = default)
        => (await PostAsync<PortalWorkInProgress>(Url($"workInProgress/startBreak"), progress, ct).ConfigureAwait(false))!;

    public async Task<PortalWorkInProgress> StopWorkBreakAsync(PortalWorkInProgress progress, CancellationToken ct = default)
        => (await PostAsync<PortalWorkInProgress>(Url($"workInProgress/stopBreak"), progress, ct).ConfigureAwait(false))!;

    public Task<bool> CompleteWorkProgressAsync(ProgressCompleteRequest request, CancellationToken ct = default)
        => PostOkAsync(Url($"workInProgress/complete"), request, ct);

    public Task<bool> CancelWorkProgressAsync(Guid progressId, CancellationToken ct = default)
        => PostOkAsync(Url($"workInProgress/{progressId}/cancel"), null, ct);

    // ---------------- Notifications ----------------

    public Task<IReadOnlyList<PortalInboxNotification>> GetInboxNotificationsAsync(InboxNotificationRequest request, CancellationToken ct = default)
        => PostListAsync<PortalInboxNotification>(Url($"notifications/list"), request, ct);

    public Task<IReadOnlyList<PortalStaffNotification>> GetStaffNotificationsAsync(StaffNotificationListRequest request, CancellationToken ct = default)
        => PostListAsync<PortalStaffNotification>(Url($"staffNotifications/list"), request, ct);

    /// <summary>
    /// The body is a bare JSON number; 404 or an empty body reads as 0, other failures throw.
    /// </summary>
    public async Task<int> GetUnreadNotificationCountAsync(CancellationToken ct = default)
    {
        // Built once so that the same text appears in the request and in any exception message.
        var url = Url($"notifications/unreadCount");
        using var response = await SendAsync(HttpMethod.Get, url, null, ct).ConfigureAwait(false);
        // A 404 is treated as no unread notifications before EnsureSuccessAsync runs, since that
        // method would throw for it.
        if (response.StatusCode == HttpStatusCode.NotFound) return 0;
        await EnsureSuccessAsync(response, HttpMethod.Get, url, ct).ConfigureAwait(false);
        // Reading as int? lets an empty body or a JSON null become 0 through ??. The web defaults
        // also accept a quoted number, so both 5 and "5" give 5, while any other shape throws
        // JsonException.
        return await ReadJsonAsync<int?>(response, ct).ConfigureAwait(false) ?? 0;
    }

    /// <summary>
    /// The whole notification object is posted back, not just its id; the staff variant below puts
    /// the id in the path instead.
    /// </summary>
    public Task<bool> MarkInboxNotificationReadAsync(PortalInboxNotification notification, CancellationToken ct = default)
        => PostOkAsync(Url($"notification/markRead"), notification, ct);

    public Task<bool> MarkStaffNotificationReadAsync(int messageId, CancellationToken ct = default)
        => PostOkAsync(Url($"staffNotification/{messageId}/markRead"), null, ct);

    public Task<bool> MarkAllStaffNotificationsReadAsync(CancellationToken ct = default)
        => PostOkAsync(Url($"staffNotifications/markAllRead"), null, ct);

    // ---------------- Time logs ----------------

    public Task<IReadOnlyList<PortalTimeLog>> GetAccountTimeLogsAsync(long accountId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<PortalTimeLog>(Url($"timeLogs/account", ("accountId", accountId), ("start", start), ("end", end)), ct);

    /// <summary>
    /// The company id sits in the path, and userId joins the date range in the query.
    /// </summary>
    public Task<IReadOnlyList<PortalTimeLog>> GetCompanyTimeLogsAsync(int userId, int companyId, DateTime start, DateTime end, CancellationToken ct = default)
        => GetListAsync<PortalTimeLog>(Url($"customer/{companyId}/timeLogs", ("userId", userId), ("start", start), ("end", end)), ct);

    // ---------------- Time clock punches ----------------

    public Task<IReadOnlyList<TimeClockEntry>> GetAccountPunchesAsync(PunchRangeRequest request, CancellationToken ct = default)
        => PostListAsync<TimeClockEntry>(Url($"punches/account"), request, ct);

    public Task<IReadOnlyList<TimeClockEntry>> GetUserPunchesAsync(PunchRangeRequest request, CancellationToken ct = default)
        => PostListAsync<TimeClockEntry>(Url($"punches/user"), request, ct);

    // ---------------- Time tracking summaries + WIP ----------------

    public Task<IReadOnlyList<PortalTeamSummary>> GetTeamSummaryAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalTeamSummary>(Url($"team/summary", ("accountId", accountId)), ct);

    /// <summary>
    /// This overloads the int-userId GetWorkInProgressAsync by parameter type alone. An int
    /// argument picks the single-user tuple version and a long picks this account-wide list, so the
    /// type of the argument decides which route is called.
    /// </summary>
    public Task<IReadOnlyList<PortalWorkInProgress>> GetWorkInProgressAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalWorkInProgress>(Url($"workInProgress/account", ("accountId", accountId)), ct);

    public Task<IReadOnlyList<InsightsHoursRow>> GetAllTimeHoursByServiceAsync(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<InsightsHoursRow>(Url($"insights/allTimeHoursByService", ("userId", userId), ("accountId", accountId)), ct);

    // ---------------- Staff person stats / profile ----------------

    public Task<PortalPersonStats?> GetPersonStatsAsync(int userId, long accountId, CancellationToken ct = default)
        => GetOrNullAsync<PortalPersonStats>(Url($"staff/{userId}/stats", ("accountId", accountId)), ct);

    public Task<PortalUserProfile?> GetUserProfileAsync(int userId, CancellationToken ct = default)
        => GetOrNullAsync<PortalUserProfile>(Url($"profile/{userId}"), ct);

    /// <summary>
    /// The returned string is null on success even though the signature says string. A non-null
    /// value is the portal's message: either a refusal sent with a success status, or the error
    /// text or status fallback.
    /// </summary>
    public async Task<string> UpdateUserProfileAsync(PortalUserProfile profile, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"profile/update"), profile, ct).ConfigureAwait(false))!;

    // ---------------- Account settings ----------------

    public Task<PortalAccountSettings?> GetAccountSettingsAsync(long accountId, CancellationToken ct = default)
        => GetOrNullAsync<PortalAccountSettings>(Url($"accountSettings/{accountId}"), ct);

    public async Task<string> UpdateAccountSettingsAsync(PortalAccountSettings account, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"accountSettings/update"), account, ct).ConfigureAwait(false))!;

    public async Task<string> InviteAccountUserAsync(PortalAccountInvite invite, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"accountUser/invite"), invite, ct).ConfigureAwait(false))!;

    public async Task<string> UpdateAccountUserAsync(PortalAccountUser user, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"accountUser/update"), user, ct).ConfigureAwait(false))!;

    /// <summary>
    /// A DELETE read through MessageAsync, so the caller gets the portal's reason text rather than
    /// the bare false that the DeleteOkAsync routes give.
    /// </summary>
    public async Task<string> RemoveAccountUserAsync(long accountUserId, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Delete, Url($"accountUser/{accountUserId}"), null, ct).ConfigureAwait(false))!;

    /// <summary>
    /// A POST with no content under the message convention, so null means the resync was accepted.
    /// </summary>
    public async Task<string> ResyncAccountSubscriptionAsync(long accountId, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"account/{accountId}/resyncSubscription"), null, ct).ConfigureAwait(false))!;

    public Task<IReadOnlyList<PortalAccountSubscription>> GetAccountSubscriptionsAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalAccountSubscription>(Url($"account/{accountId}/subscriptions"), ct);

    public Task<IReadOnlyList<PortalInvoice>> GetAccountInvoicesAsync(long accountId, CancellationToken ct = default)
        => GetListAsync<PortalInvoice>(Url($"account/{accountId}/invoices"), ct);

    // ---------------- Notes extras ----------------

    public Task<bool> RemoveNoteAsync(Guid noteId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"note/{noteId}"), ct);

    public Task<IReadOnlyList<PortalNoteTag>> GetNoteTagsAsync(Guid noteId, CancellationToken ct = default)
        => GetListAsync<PortalNoteTag>(Url($"note/{noteId}/tags"), ct);

    /// <summary>
    /// noteId and tag both go in the query. The tag is escaped, so a '&amp;' inside it becomes %26
    /// and cannot split the query. Any non-success status gives null instead of throwing.
    /// </summary>
    public Task<PortalNoteTag?> AddNoteTagAsync(Guid noteId, string tag, CancellationToken ct = default)
        => PostOrNullAsync<PortalNoteTag>(Url($"noteTag/add", ("noteId", noteId), ("tag", tag)), null, ct);

    public Task<bool> RemoveNoteTagAsync(Guid tagId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"noteTag/{tagId}"), ct);

    public Task<IReadOnlyList<PortalNoteBook>> GetNoteBooksAsync(int userId, CancellationToken ct = default)
        => GetListAsync<PortalNoteBook>(Url($"noteBooks/list", ("userId", userId)), ct);

    /// <summary>
    /// Like AddNoteTagAsync, a refused or failed add returns null rather than throwing, while a
    /// lost connection still throws.
    /// </summary>
    public Task<PortalNoteBook?> AddNoteBookAsync(PortalNoteBook book, CancellationToken ct = default)
        => PostOrNullAsync<PortalNoteBook>(Url($"noteBook/add"), book, ct);

    public Task<PortalNoteBook?> UpdateNoteBookAsync(PortalNoteBook book, CancellationToken ct = default)
        => PostOrNullAsync<PortalNoteBook>(Url($"noteBook/update"), book, ct);

    public Task<bool> RemoveNoteBookAsync(Guid bookId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"noteBook/{bookId}"), ct);

    public Task<bool> AssignNotesToBookAsync(NoteBookAssignRequest request, CancellationToken ct = default)
        => PostOkAsync(Url($"noteBooks/assign"), request, ct);

    // ---------------- Customers / projects ----------------

    public Task<IReadOnlyList<PortalCustomer>> GetMyCompanies2Async(int userId, long accountId, CancellationToken ct = default)
        => GetListAsync<PortalCustomer>(Url($"customers/getCompanies", ("userId", userId), ("accountId", accountId)), ct);

    public async Task<PortalProject> AddProjectAsync(AddProjectRequest request, CancellationToken ct = default)
        => (await PostAsync<PortalProject>(Url($"projects/add"), request, ct).ConfigureAwait(false))!;

    /// <summary>
    /// Returned as a raw JsonObject rather than a DTO, so its keys are exactly those the portal
    /// sent. A non-success status or an empty body gives null.
    /// </summary>
    public Task<JsonObject?> GetProjectDetailAsync(int groupId, CancellationToken ct = default)
        => GetOrNullAsync<JsonObject>(Url($"project/{groupId}"), ct);

    /// <summary>
    /// The JsonObject is serialized as it stands and the camelCase policy does not rename its keys.
    /// A detail read by GetProjectDetailAsync can therefore be edited and sent back with the same
    /// names.
    /// </summary>
    public async Task<string> UpdateProjectAsync(JsonObject group, CancellationToken ct = default)
        => (await MessageAsync(HttpMethod.Post, Url($"project/update"), group, ct).ConfigureAwait(false))!;

    public Task<IReadOnlyList<PortalProjectStaff>> GetProjectStaffAsync(int groupId, CancellationToken ct = default)
        => GetListAsync<PortalProjectStaff>(Url($"project/{groupId}/staff"), ct);

    /// <summary>
    /// The user id travels in the query and the group id in the path; the removal below carries
    /// both in the path instead.
    /// </summary>
    public Task<bool> AddProjectMemberAsync(int groupId, int userId, CancellationToken ct = default)
        => PostOkAsync(Url($"project/{groupId}/member", ("userId", userId)), null, ct);

    public Task<bool> RemoveProjectMemberAsync(int groupId, int userId, CancellationToken ct = default)
        => DeleteOkAsync(Url($"project/{groupId}/member/{userId}"), ct);

    /// <summary>
    /// The email is escaped in the query, so '@' becomes %40 and '+' becomes %2B, which keeps a
    /// plus-addressed email intact. A null email drops the parameter.
    /// </summary>
    public Task<bool> ResendClientInviteAsync(string email, CancellationToken ct = default)
        => PostOkAsync(Url($"client/resendInvite", ("email", email)), null, ct);

    public Task<bool> UnassignClientAsync(int clientId, int companyId, CancellationToken ct = default)
        => PostOkAsync(Url($"client/unassign", ("clientId", clientId), ("companyId", companyId)), null, ct);

    /// <summary>
    /// Follows PostIdAsync's rules with no content: the client id comes back only on a success
    /// status with a positive numeric body, otherwise null.
    /// </summary>
    public Task<int?> ReaddClientAsync(string email, int companyId, CancellationToken ct = default)
        => PostIdAsync(Url($"client/readd", ("email", email), ("companyId", companyId)), null, ct);

    public Task<IReadOnlyList<ClientTicketVisibility>> GetClientTicketVisibilityAsync(int companyId, CancellationToken ct = default)
        => GetListAsync<ClientTicketVisibility>(Url($"customer/{companyId}/ticketVisibility"), ct);

    /// <summary>
    /// visibility is passed through as given. Url escapes it but does not check it against any set
    /// of values.
    /// </summary>
    public Task<bool> SetClientTicketVisibilityAsync(int clientId, int companyId, string visibility, CancellationToken ct = default)
        => PostOkAsync(Url($"client/ticketVisibility", ("clientId", clientId), ("companyId", companyId), ("visibility", visibility)), null, ct);

    // ---------------- Ticket lookup / attention flag ----------------

    public Task<IReadOnlyList<PortalTask>> LookupCompletedTicketsAsync(TicketRequest request, CancellationToken ct = default)
        => PostListAsync<PortalTask>(Url($"tickets/completed"), request, ct);

    /// <summary>
    /// state is sent as lowercase true or false, because bool has its own arm in Format ahead of
    /// the generic fallbacks.
    /// </summary>
    public Task<bool> SetTaskAttentionAsync(long taskId, int userId, bool state, CancellationToken ct = default)
        => PostOkAsync(Url($"task/{taskId}/attention", ("userId", userId), ("state", state)), null, ct);

    // ================= helpers =================

    /// <summary>Wire shape of <c>GET /api/portal/workInProgress/current</c>.</summary>
    private sealed class WorkInProgressState
    {
        /// <summary>
        /// The explicit names pin the two wire keys. With case-insensitive reading, other casings
        /// such as Active also match.
        /// </summary>
        [JsonPropertyName("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Nullable so that a null or missing progress member deserializes without error, leaving
        /// the fallback to GetWorkInProgressAsync.
        /// </summary>
        [JsonPropertyName("progress")]
        public PortalWorkInProgress? Progress { get; set; }
    }

    /// <summary>
    /// <c>api/portal/</c> + the path (formatted invariantly) + the query, each value formatted
    /// invariantly and escaped; null values are left out.
    /// </summary>
    private static string Url(FormattableString path, params (string Name, object? Value)[] query)
    {
        // Holes in the path are formatted invariantly but not escaped; only query values pass
        // through EscapeDataString, so text values belong in the query.
        var url = Prefix + path.ToString(CultureInfo.InvariantCulture);
        // Dropping null values first means Format never receives null, and an absent optional
        // argument leaves no empty name= pair behind.
        var parts = query.Where(q => q.Value is not null)
            .Select(q => q.Name + "=" + Uri.EscapeDataString(Format(q.Value!)));
        // For example, Url($"tasks/pending", ("userId", 7), ("accountId", 42L)) gives
        // api/portal/tasks/pending?userId=7&accountId=42. Names are not escaped, so they have to
        // stay URL-safe, as all the names here are.
        var qs = string.Join("&", parts);
        // When there are no query values, or all of them are null, no '?' is appended.
        return qs.Length == 0 ? url : url + "?" + qs;
    }

    /// <summary>Invariant text of a query or form value; dates in round-trip ("O") form.</summary>
    private static string Format(object value) => value switch
    {
        string s => s,
        bool b => b ? "true" : "false",
        DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };

    /// <summary>Sends one request with the current bearer token and an optional JSON body.</summary>
    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object? body, CancellationToken ct)
        => SendContentAsync(method, url, body is null ? null : JsonContent.Create(body, body.GetType(), mediaType: null, JsonOptions), ct);

    /// <summary>Sends one request with the current bearer token and the given content.</summary>
    private async Task<HttpResponseMessage> SendContentAsync(HttpMethod method, string url, HttpContent? content, CancellationToken ct)
    {
        // The request is disposed when this method returns, and that disposes its content as well.
        // The response is handed to the caller, who disposes it.
        using var request = new HttpRequestMessage(method, url) { Content = content };
        // Read once into a local so that a concurrent change to SessionToken cannot split the
        // empty check from the header value.
        var token = SessionToken;
        if (!string.IsNullOrEmpty(token))
        {
            // Set on each request rather than on DefaultRequestHeaders, so the HttpClient itself
            // carries no token and a token change touches no shared client state.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        // ResponseHeadersRead returns once the headers arrive and leaves the body unread, so
        // callers stream or buffer it themselves. Transport failures surface here as
        // HttpRequestException, and timeouts or cancellation as TaskCanceledException.
        return await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
    }

    private Task<IReadOnlyList<T>> GetListAsync<T>(string url, CancellationToken ct)
        => ListAsync<T>(HttpMethod.Get, url, null, ct);

    /// <summary>
    /// body is non-nullable here, so every POSTed list route sends a JSON body.
    /// </summary>
    private Task<IReadOnlyList<T>> PostListAsync<T>(string url, object body, CancellationToken ct)
        => ListAsync<T>(HttpMethod.Post, url, body, ct);

    /// <summary>A JSON array; empty on 404 or an empty/null body, throws on other failures.</summary>
    private async Task<IReadOnlyList<T>> ListAsync<T>(HttpMethod method, string url, object? body, CancellationToken ct)
    {
        using var response = await SendAsync(method, url, body, ct).ConfigureAwait(false);
        // Checked before EnsureSuccessAsync, which would throw for 404. Only this status gets the
        // empty-list treatment, so 401 or 500 still throw.
        if (response.StatusCode == HttpStatusCode.NotFound) return [];
        await EnsureSuccessAsync(response, method, url, ct).ConfigureAwait(false);
        // A JSON null parses as a null List<T> and an empty or whitespace body gives default; ??
        // turns both into an empty list. A body that is an object rather than an array throws
        // JsonException.
        return await ReadJsonAsync<List<T>>(response, ct).ConfigureAwait(false) ?? [];
    }

    private Task<T?> GetAsync<T>(string url, CancellationToken ct)
        => ReadAsync<T>(HttpMethod.Get, url, null, orNull: false, ct);

    private Task<T?> PostAsync<T>(string url, object? body, CancellationToken ct)
        => ReadAsync<T>(HttpMethod.Post, url, body, orNull: false, ct);

    /// <summary>
    /// Setting orNull to true is what gives the nullable members their null on any non-success
    /// answer.
    /// </summary>
    private Task<T?> GetOrNullAsync<T>(string url, CancellationToken ct)
        => ReadAsync<T>(HttpMethod.Get, url, null, orNull: true, ct);

    private Task<T?> PostOrNullAsync<T>(string url, object? body, CancellationToken ct)
        => ReadAsync<T>(HttpMethod.Post, url, body, orNull: true, ct);

    /// <summary>
    /// One JSON value; default on an empty body. A non-success status gives default when
    /// <paramref name="orNull"/>, otherwise throws.
    /// </summary>
    private async Task<T?> ReadAsync<T>(HttpMethod method, string url, object? body, bool orNull, CancellationToken ct)
    {
        using var response = await SendAsync(method, url, body, ct).ConfigureAwait(false);
        // Only the orNull path stops here. Otherwise EnsureSuccessAsync throws on the same
        // condition, so the body is reached only after a success.
        if (!response.IsSuccessStatusCode && orNull) return default;
        await EnsureSuccessAsync(response, method, url, ct).ConfigureAwait(false);
        // A body that does not parse as T throws JsonException, which ReadAsync does not catch;
        // PostIdAsync is the only helper that turns a parse failure into null.
        return await ReadJsonAsync<T>(response, ct).ConfigureAwait(false);
    }

    private Task<bool> PostOkAsync(string url, object? body, CancellationToken ct)
        => OkAsync(HttpMethod.Post, url, body, ct);

    private Task<bool> DeleteOkAsync(string url, CancellationToken ct)
        => OkAsync(HttpMethod.Delete, url, null, ct);

    /// <summary>Whether the portal answered with a success status.</summary>
    private async Task<bool> OkAsync(HttpMethod method, string url, object? body, CancellationToken ct)
    {
        using var response = await SendAsync(method, url, body, ct).ConfigureAwait(false);
        // The body is never read, so a success answer carrying an error message still counts as
        // true; routes that need the message use MessageAsync.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The new record's id: a success answer whose body is a positive JSON number (or a numeric
    /// string); null otherwise.
    /// </summary>
    private async Task<int?> PostIdAsync(string url, object? body, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Post, url, body, ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode) return null;
        int? id;
        try
        {
            // For example, a body of 17 gives 17, the JSON string "17" also gives 17 through the
            // web defaults, and null or an empty body gives null.
            id = await ReadJsonAsync<int?>(response, ct).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            // A body that is not a number, such as an object or plain text, is read as no id
            // rather than as an error.
            return null;
        }
        // Comparing null with 0 is false in C#, so a null id stays null, and 0 or a negative id
        // also becomes null.
        return id > 0 ? id : null;
    }

    /// <summary>
    /// The portal's message convention: null means success. On success, a non-blank message in
    /// the body is returned as a refusal; on failure, the body's message or a fallback naming the
    /// status.
    /// </summary>
    private async Task<string?> MessageAsync(HttpMethod method, string url, object? body, CancellationToken ct)
    {
        using var response = await SendAsync(method, url, body, ct).ConfigureAwait(false);
        // Read before the status check because both branches need it; the body is read only this
        // once.
        var message = await ReadMessageAsync(response, ct).ConfigureAwait(false);
        // For example, 200 with {"message":"Name taken"} gives "Name taken", while 200 with an
        // empty body or {"ok":true} gives null.
        if (response.IsSuccessStatusCode) return string.IsNullOrWhiteSpace(message) ? null : message;
        // For example, 500 with an empty body and the reason phrase Internal Server Error gives
        // "The portal answered 500 (Internal Server Error).", and 400 with the plain text bad
        // input gives "bad input".
        return string.IsNullOrWhiteSpace(message) ? StatusText(response) : message;
    }

    /// <summary>Multipart form: the text fields plus the file at <paramref name="filePath"/> as "file".</summary>
    private async Task<T?> UploadAsync<T>(string url, (string Name, string Value)[] fields, string filePath, CancellationToken ct)
    {
        // Opened before the form and the request, so a missing file throws without sending
        // anything. await using closes it only after the response has been read, once the form no
        // longer needs it.
        await using var file = File.OpenRead(filePath);
        using var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
        {
            // Each text field becomes its own part, named after the tuple's first item, with
            // StringContent's default UTF-8 text/plain type.
            form.Add(new StringContent(value), name);
        }
        // StreamContent reads from the stream's current position, which is the start because the
        // file was just opened. The form owns this part and disposes it along with itself.
        var filePart = new StreamContent(file);
        // A fixed octet-stream type is sent whatever the file's extension, so the client gives the
        // portal no type hint.
        filePart.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        // Only the file name goes in the part's Content-Disposition, so the local folder path is
        // not sent. The part is always named "file".
        form.Add(filePart, "file", Path.GetFileName(filePath));

        // SendContentAsync is called directly because the form is not JSON; the bearer token is
        // still attached the same way.
        using var response = await SendContentAsync(HttpMethod.Post, url, form, ct).ConfigureAwait(false);
        // An upload refusal always throws; uploads have no null or false variant.
        await EnsureSuccessAsync(response, HttpMethod.Post, url, ct).ConfigureAwait(false);
        return await ReadJsonAsync<T>(response, ct).ConfigureAwait(false);
    }

    /// <summary>Deserializes the body; default when it is empty or whitespace.</summary>
    private static async Task<T?> ReadJsonAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        // The whole body is buffered in memory before parsing, which lets the whitespace check see
        // every byte.
        var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
        // Only the four JSON whitespace bytes count as blank. All is also true for zero bytes, so
        // a zero-length body returns default too.
        if (bytes.All(b => b is (byte)' ' or (byte)'\t' or (byte)'\r' or (byte)'\n')) return default;
        // A literal JSON null deserializes to null for reference and nullable types, and callers
        // treat that like an empty body.
        return JsonSerializer.Deserialize<T>(bytes, JsonOptions);
    }

    /// <summary>
    /// The message a body carries: a JSON string, the <c>message</c> member of a JSON object, or
    /// plain (non-JSON) text. Null when the body is empty or holds no message.
    /// </summary>
    private static async Task<string?> ReadMessageAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // A blank body carries no message; MessageAsync then falls back to the status text on
        // failure, or to null on success.
        if (string.IsNullOrWhiteSpace(text)) return null;
        try
        {
            using var doc = JsonDocument.Parse(text);
            var root = doc.RootElement;
            // A bare JSON string body is the message itself, not trimmed; for example, "Not
            // allowed" returns Not allowed.
            if (root.ValueKind == JsonValueKind.String) return root.GetString();
            if (root.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in root.EnumerateObject())
                {
                    // Names match case-insensitively, so Message or MESSAGE also count, and the
                    // first such member ends the search.
                    if (string.Equals(property.Name, "message", StringComparison.OrdinalIgnoreCase))
                    {
                        // A message member holding a number, object or null yields null rather
                        // than its text, and no other member is consulted.
                        return property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : null;
                    }
                }
            }
            // Numbers, arrays, booleans, null and objects with no message member all end up here
            // as no message.
            return null;
        }
        catch (JsonException)
        {
            // Anything that is not JSON, such as plain text or an HTML page, is returned whole,
            // trimmed, as the message.
            return text.Trim();
        }
    }

    /// <summary>Throws <see cref="HttpRequestException"/> with the status code on a non-success answer.</summary>
    private static async Task EnsureSuccessAsync(HttpResponseMessage response, HttpMethod method, string url, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode) return;
        string? message = null;
        try
        {
            // Reading the body can still fail after the headers have arrived, because
            // SendContentAsync does not buffer it. That failure is swallowed so the status-based
            // exception below is still thrown.
            message = await ReadMessageAsync(response, ct).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            // The status is what matters; a body that cannot be read adds nothing.
        }
        // For example, a 409 on POST api/portal/task/update with {"message":"Locked"} gives "POST
        // api/portal/task/update: The portal answered 409 (Conflict). Locked". The URL includes
        // its query string.
        var text = $"{method} {url}: {StatusText(response)}";
        if (!string.IsNullOrWhiteSpace(message)) text += " " + message;
        // Passing the status code lets callers read HttpRequestException.StatusCode, which is null
        // on HttpClient's transport failures; that is how a refusal is told apart from no answer.
        throw new HttpRequestException(text, null, response.StatusCode);
    }

    /// <summary>
    /// When the response has no reason phrase, the status enum's name is used, or the bare number
    /// for a code with no enum name. For example, a 404 without a phrase gives "The portal answered
    /// 404 (NotFound)."
    /// </summary>
    private static string StatusText(HttpResponseMessage response)
        => $"The portal answered {(int)response.StatusCode} ({response.ReasonPhrase ?? response.StatusCode.ToString()}).";
}
