/*
 * Declares the asynchronous contract the desktop app uses for each Portal call. It covers tasks,
 * notes, clients and customers, insights, AI chat, time clock and timers, media, rooms, files,
 * notifications, account settings and projects. Every member returns a Task and takes a
 * CancellationToken that defaults to default, so a caller that omits it gets an operation that
 * cannot be cancelled. Ids depend on the entity. Tasks, logs, assignees, room users and most
 * account ids are long. Users, groups, rooms, companies, clients and files are int. Notes, AI
 * jobs, media, chat messages, comments, timers, tags and books are Guid.
 */
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.Api;

/// <summary>
/// Client for the RenraTor Portal WebAPI.
/// </summary>
public interface IPortalApi
{
    Task<IReadOnlyList<PortalTask>> GetMyPendingTasksAsync(int userId, long accountId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalTask>> GetAccountTasksAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Parameter order is accountId then userId, the reverse of the two neighbouring queries.
    /// Swapping them with a long account id fails to compile, since long has no implicit conversion
    /// to int. If both values sit in int variables, the swapped call compiles and sends each id to
    /// the wrong parameter.
    /// </summary>
    Task<IReadOnlyList<PortalTask>> GetPinnedTasksAsync(long accountId, int userId, CancellationToken ct = default);
    /// <summary>
    /// Takes a TicketRequest object instead of separate ids; LookupCompletedTicketsAsync accepts
    /// the same type, so one request can drive both lookups.
    /// </summary>
    Task<IReadOnlyList<PortalTask>> LookupTicketsAsync(TicketRequest request, CancellationToken ct = default);
    Task<IReadOnlyList<PortalProject>> GetActiveProjectsAsync(int userId, long accountId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalTask>> GetGroupTasksAsync(int groupId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalAccountUser>> GetAccountUsersAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Returns PlatformAccount from the Models namespace, not a Portal-prefixed type, and is
    /// declared non-nullable, unlike GetAccountSettingsAsync.
    /// </summary>
    Task<PlatformAccount> GetAccountDetailAsync(long accountId, CancellationToken ct = default);
    Task<PortalTask> UpdateTaskAsync(PortalTask task, CancellationToken ct = default);
    Task<IReadOnlyList<PortalComment>> GetTaskCommentsAsync(long taskId, CancellationToken ct = default);
    /// <summary>
    /// Staff assignees are added by int userId and client assignees by int clientId; both return a
    /// PortalAssignee.
    /// </summary>
    Task<PortalAssignee> AddTaskStaffAssigneeAsync(long taskId, int userId, CancellationToken ct = default);
    Task<PortalAssignee> AddTaskClientAssigneeAsync(long taskId, int clientId, CancellationToken ct = default);
    /// <summary>
    /// Removal takes the assignee record's long id, not the task-and-person pair used to add it, so
    /// the caller must hold that id.
    /// </summary>
    Task<bool> RemoveTaskAssigneeAsync(long assigneeId, CancellationToken ct = default);
    Task<PortalTask> GetTaskAsync(long taskId, CancellationToken ct = default);
    /// <summary>
    /// Add and update share TaskLogRequest, while delete needs only the long log id; all three
    /// report just a bool.
    /// </summary>
    Task<bool> AddTaskLogAsync(TaskLogRequest log, CancellationToken ct = default);
    Task<bool> UpdateTaskLogAsync(TaskLogRequest log, CancellationToken ct = default);
    Task<bool> DeleteTaskLogAsync(long logId, CancellationToken ct = default);
    /// <summary>
    /// Audio must already be Base64 text plus its MIME type, so raw bytes need
    /// Convert.ToBase64String first. Base64 turns every 3 bytes into 4 characters, so 300 KB of
    /// audio becomes about 400 KB of text.
    /// </summary>
    Task<TranscriptionOutcome> TranscribeAudioAsync(string audioBase64, string mimeType, CancellationToken ct = default);
    /// <summary>
    /// The free text sits between the numeric ids, and the call returns only a bool.
    /// </summary>
    Task<bool> AiTaskLogAsync(long accountId, int userId, string text, long taskId, CancellationToken ct = default);

    // ---------------- Notes ----------------
    Task<IReadOnlyList<PortalNote>> GetMyNotesAsync(CancellationToken ct = default);
    Task<PortalNote> GetNoteAsync(Guid noteId, CancellationToken ct = default);
    Task<PortalNote> AddNoteAsync(PortalNote note, CancellationToken ct = default);
    /// <summary>
    /// Update reports only a bool, while AddNoteAsync returns a PortalNote, so only the add path
    /// hands back a note object.
    /// </summary>
    Task<bool> UpdateNoteAsync(PortalNote note, CancellationToken ct = default);
    Task<IReadOnlyList<PortalNoteRevision>> GetNoteRevisionsAsync(Guid noteId, CancellationToken ct = default);

    // ---------------- Companies / clients ----------------
    Task<IReadOnlyList<PortalClient>> GetClientsByCompanyAsync(int companyId, CancellationToken ct = default);
    /// <summary>
    /// Returns int?, so null is a possible result and callers must check HasValue before using the
    /// new client id; ReaddClientAsync and AddCustomerAsync share this shape.
    /// </summary>
    Task<int?> AddClientAsync(AddClientRequest request, CancellationToken ct = default);
    /// <summary>
    /// Both activation and deactivation go through one call chosen by the bool.
    /// </summary>
    Task<bool> SetClientActiveAsync(int clientId, bool isActive, CancellationToken ct = default);
    /// <summary>Company tickets.</summary>
    Task<IReadOnlyList<PortalTask>> GetCompanyTasksAsync(int companyId, int userId, CancellationToken ct = default);

    // ---------------- Insights hours ----------------
    Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByPersonAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default);
    /// <summary>
    /// The four insights queries share one signature and the InsightsHoursRow result, so a caller
    /// can switch among them by choosing which to call. Their DateTime bounds carry no offset,
    /// unlike StartWorkProgressAsync's DateTimeOffset, so local versus UTC depends on each value's
    /// Kind.
    /// </summary>
    Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByActivityAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default);
    Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByProjectAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default);
    Task<IReadOnlyList<InsightsHoursRow>> GetInsightsHoursByAccountAsync(int userId, long accountId, DateTime start, DateTime end, CancellationToken ct = default);

    // ---------------- Customers ----------------
    Task<IReadOnlyList<PortalCustomer>> ListCustomersAsync(int userId, int accountId, CancellationToken ct = default);
    /// <summary>
    /// ListCustomersAsync, just above, takes accountId as int while most members take long. A long
    /// account id must be cast, and a value above 2,147,483,647 does not fit.
    /// </summary>
    Task<PortalCustomer> GetCustomerAsync(int companyId, CancellationToken ct = default);
    Task<int?> AddCustomerAsync(PortalCustomer customer, CancellationToken ct = default);
    /// <summary>
    /// Returns a string rather than a bool, as do the profile and account updates, so success is
    /// read from that string.
    /// </summary>
    Task<string> UpdateCustomerAsync(PortalCustomer customer, CancellationToken ct = default);

    // ---------------- AI chat ----------------
    Task<IReadOnlyList<PortalAiThread>> GetAiThreadsByUserAsync(int userId, long accountId, CancellationToken ct = default);
    /// <summary>
    /// Threads are fetched through an AiThreadLookupRequest object rather than a bare id.
    /// </summary>
    Task<PortalAiThread> GetAiThreadHistoryAsync(AiThreadLookupRequest request, CancellationToken ct = default);
    Task<PortalAiThread> AddAiThreadAsync(PortalAiThread thread, CancellationToken ct = default);
    Task<PortalAiThread> UpdateAiThreadAsync(PortalAiThread thread, CancellationToken ct = default);
    /// <summary>
    /// AiKnowledgeQueryAsync and AddAiJobAsync take the same AiQueryRequest. One returns a list of
    /// AiQueryResponse, the other a PortalAiThreadJob.
    /// </summary>
    Task<IReadOnlyList<AiQueryResponse>> AiKnowledgeQueryAsync(AiQueryRequest request, CancellationToken ct = default);
    Task<PortalAiThreadJob> AddAiJobAsync(AiQueryRequest request, CancellationToken ct = default);
    Task<IReadOnlyList<PortalAiThreadJob>> GetScheduledAiJobsAsync(long accountId, int userId, CancellationToken ct = default);
    Task<bool> CancelAiJobAsync(Guid jobId, CancellationToken ct = default);
    /// <summary>
    /// Cancelling needs only the job Guid, while rescheduling sends the whole job and gets a
    /// PortalAiThreadJob back.
    /// </summary>
    Task<PortalAiThreadJob> RescheduleAiJobAsync(PortalAiThreadJob job, CancellationToken ct = default);

    // ---------------- Time clock ----------------
    Task<TimeClockEntry?> GetLastPunchAsync(int userId, long accountId, string type, CancellationToken ct = default);
    /// <summary>
    /// Declared non-nullable, whereas GetLastPunchAsync above is TimeClockEntry?, so only that
    /// lookup may yield null.
    /// </summary>
    Task<TimeClockEntry> ClockPunchAsync(TimeClockPunchRequest request, CancellationToken ct = default);

    // ---------------- Media catalog ----------------
    Task<IReadOnlyList<PortalMediaCatalogItem>> GetMediaCatalogAsync(CancellationToken ct = default);
    Task<PortalMediaCatalogItem> UpdateMediaCatalogAsync(PortalMediaCatalogItem item, CancellationToken ct = default);
    Task<bool> RemoveMediaCatalogAsync(Guid mediaId, CancellationToken ct = default);
    /// <summary>
    /// Takes a file path string rather than a stream, plus title, description and an aiEnabled
    /// flag; items are then updated or removed by their Guid.
    /// </summary>
    Task<PortalMediaCatalogItem> UploadMediaCatalogAsync(string filePath, string title, string description, bool aiEnabled, CancellationToken ct = default);

    // ---------------- Rooms ----------------
    Task<IReadOnlyList<PortalRoom>> GetRoomsByAccountAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Declared PortalRoom?, so a null room must be handled.
    /// </summary>
    Task<PortalRoom?> GetRoomDetailAsync(int roomId, CancellationToken ct = default);
    /// <summary>
    /// Returns only a bool, so no room or id comes back; a caller needing the new room has to list
    /// the account's rooms again.
    /// </summary>
    Task<bool> AddRoomAsync(PortalRoomCreate room, CancellationToken ct = default);
    Task<bool> UpdateRoomAsync(PortalRoom room, CancellationToken ct = default);
    Task<IReadOnlyList<PortalRoomChat>> GetRoomMessagesAsync(int roomId, CancellationToken ct = default);
    /// <summary>
    /// Posting uses PortalRoomChatPost but returns PortalRoomChat, the type update takes; removal
    /// uses the chat Guid.
    /// </summary>
    Task<PortalRoomChat> AddRoomMessageAsync(PortalRoomChatPost message, CancellationToken ct = default);
    Task<bool> UpdateRoomMessageAsync(PortalRoomChat message, CancellationToken ct = default);
    Task<bool> RemoveRoomMessageAsync(Guid chatId, CancellationToken ct = default);
    /// <summary>
    /// Room users are added with PortalRoomUserAdd, updated with PortalRoomUser and removed by long
    /// roomUserId.
    /// </summary>
    Task<bool> AddRoomUserAsync(PortalRoomUserAdd user, CancellationToken ct = default);
    Task<bool> UpdateRoomUserAsync(PortalRoomUser user, CancellationToken ct = default);
    Task<bool> RemoveRoomUserAsync(long roomUserId, CancellationToken ct = default);

    // ---------------- Tasks: create / delete, services ----------------
    Task<PortalTask> AddTaskAsync(NewTaskRequest request, CancellationToken ct = default);
    Task<bool> DeleteTaskAsync(long taskId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalService>> GetActiveServicesAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Same signature and result type as GetMyCompanies2Async.
    /// </summary>
    Task<IReadOnlyList<PortalCustomer>> GetUserCompaniesAsync(int userId, long accountId, CancellationToken ct = default);

    // ---------------- Task comments CRUD ----------------
    Task<PortalComment> AddTaskCommentAsync(PortalComment comment, CancellationToken ct = default);
    /// <summary>
    /// Comments are listed by long task id but updated as whole objects and removed by Guid.
    /// </summary>
    Task<PortalComment> UpdateTaskCommentAsync(PortalComment comment, CancellationToken ct = default);
    Task<bool> RemoveTaskCommentAsync(Guid commentId, CancellationToken ct = default);

    // ---------------- Task/group files ----------------
    Task<IReadOnlyList<PortalGroupFile>> GetTaskFilesAsync(long taskId, CancellationToken ct = default);
    /// <summary>
    /// Upload needs the int group id and the long task id together, plus user and local path.
    /// </summary>
    Task<PortalGroupFile> UploadTaskFileAsync(int groupId, long taskId, int userId, string filePath, CancellationToken ct = default);
    /// <summary>
    /// Upload and notification are separate members, so a caller wanting both makes two calls.
    /// </summary>
    Task<bool> NotifyTaskFileUploadAsync(FileUploadNotification notification, CancellationToken ct = default);
    /// <summary>
    /// Writes into a caller-supplied Stream and returns a bool, so the caller creates the
    /// destination, for example a FileStream.
    /// </summary>
    Task<bool> DownloadGroupFileAsync(int fileId, string fileName, Stream destination, CancellationToken ct = default);
    Task<bool> DeleteGroupFileAsync(int fileId, CancellationToken ct = default);

    // ---------------- Work in progress (timer) ----------------
    Task<(bool Active, PortalWorkInProgress Progress)> GetWorkInProgressAsync(int userId, CancellationToken ct = default);
    /// <summary>
    /// Start time is a DateTimeOffset, keeping its offset, unlike the DateTime ranges elsewhere.
    /// </summary>
    Task<PortalWorkInProgress> StartWorkProgressAsync(long taskId, int userId, DateTimeOffset startDate, CancellationToken ct = default);
    /// <summary>
    /// Break start and stop each take and return a whole PortalWorkInProgress, so the caller passes
    /// the current progress object.
    /// </summary>
    Task<PortalWorkInProgress> StartWorkBreakAsync(PortalWorkInProgress progress, CancellationToken ct = default);
    Task<PortalWorkInProgress> StopWorkBreakAsync(PortalWorkInProgress progress, CancellationToken ct = default);
    /// <summary>
    /// Completion sends a ProgressCompleteRequest, while cancellation needs only the progress Guid.
    /// </summary>
    Task<bool> CompleteWorkProgressAsync(ProgressCompleteRequest request, CancellationToken ct = default);
    Task<bool> CancelWorkProgressAsync(Guid progressId, CancellationToken ct = default);

    // ---------------- Notifications ----------------
    Task<IReadOnlyList<PortalInboxNotification>> GetInboxNotificationsAsync(InboxNotificationRequest request, CancellationToken ct = default);
    Task<IReadOnlyList<PortalStaffNotification>> GetStaffNotificationsAsync(StaffNotificationListRequest request, CancellationToken ct = default);
    /// <summary>
    /// Takes no user or account id, as does MarkAllStaffNotificationsReadAsync, so whose
    /// notifications are counted is not chosen by the caller.
    /// </summary>
    Task<int> GetUnreadNotificationCountAsync(CancellationToken ct = default);
    /// <summary>
    /// Inbox items are marked by passing the whole notification, staff items by int messageId.
    /// </summary>
    Task<bool> MarkInboxNotificationReadAsync(PortalInboxNotification notification, CancellationToken ct = default);
    Task<bool> MarkStaffNotificationReadAsync(int messageId, CancellationToken ct = default);
    Task<bool> MarkAllStaffNotificationsReadAsync(CancellationToken ct = default);

    // ---------------- Time logs ----------------
    Task<IReadOnlyList<PortalTimeLog>> GetAccountTimeLogsAsync(long accountId, DateTime start, DateTime end, CancellationToken ct = default);
    /// <summary>
    /// Company logs take int user and company ids, while account logs take a long account id; both
    /// take a DateTime range.
    /// </summary>
    Task<IReadOnlyList<PortalTimeLog>> GetCompanyTimeLogsAsync(int userId, int companyId, DateTime start, DateTime end, CancellationToken ct = default);

    // ---------------- Time clock punches ----------------
    Task<IReadOnlyList<TimeClockEntry>> GetAccountPunchesAsync(PunchRangeRequest request, CancellationToken ct = default);
    /// <summary>
    /// Account and user punches share PunchRangeRequest as input.
    /// </summary>
    Task<IReadOnlyList<TimeClockEntry>> GetUserPunchesAsync(PunchRangeRequest request, CancellationToken ct = default);

    // ---------------- Time tracking summaries + WIP ----------------
    Task<IReadOnlyList<PortalTeamSummary>> GetTeamSummaryAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Shares its name with the int userId overload that returns an (Active, Progress) tuple; the
    /// argument's static type picks one. GetWorkInProgressAsync(42) calls the user overload, and a
    /// long variable calls this account overload. An account id held in an int variable silently
    /// reaches the user overload.
    /// </summary>
    Task<IReadOnlyList<PortalWorkInProgress>> GetWorkInProgressAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Has no date range, unlike the insights queries, yet returns the same row type.
    /// </summary>
    Task<IReadOnlyList<InsightsHoursRow>> GetAllTimeHoursByServiceAsync(int userId, long accountId, CancellationToken ct = default);

    // ---------------- Staff person stats ----------------
    Task<PortalPersonStats?> GetPersonStatsAsync(int userId, long accountId, CancellationToken ct = default);

    // ---------------- Staff profile ----------------
    Task<PortalUserProfile?> GetUserProfileAsync(int userId, CancellationToken ct = default);
    /// <summary>
    /// GetUserProfileAsync may return null, and the update reports a string.
    /// </summary>
    Task<string> UpdateUserProfileAsync(PortalUserProfile profile, CancellationToken ct = default);

    // ---------------- Account settings ----------------
    Task<PortalAccountSettings?> GetAccountSettingsAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Account mutations all return strings rather than bools.
    /// </summary>
    Task<string> UpdateAccountSettingsAsync(PortalAccountSettings account, CancellationToken ct = default);
    Task<string> InviteAccountUserAsync(PortalAccountInvite invite, CancellationToken ct = default);
    Task<string> UpdateAccountUserAsync(PortalAccountUser user, CancellationToken ct = default);
    Task<string> RemoveAccountUserAsync(long accountUserId, CancellationToken ct = default);
    Task<string> ResyncAccountSubscriptionAsync(long accountId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalAccountSubscription>> GetAccountSubscriptionsAsync(long accountId, CancellationToken ct = default);
    /// <summary>
    /// Subscriptions and invoices come back as lists keyed by the long account id.
    /// </summary>
    Task<IReadOnlyList<PortalInvoice>> GetAccountInvoicesAsync(long accountId, CancellationToken ct = default);

    // ---------------- Notes extras ----------------
    Task<bool> RemoveNoteAsync(Guid noteId, CancellationToken ct = default);
    Task<IReadOnlyList<PortalNoteTag>> GetNoteTagsAsync(Guid noteId, CancellationToken ct = default);
    /// <summary>
    /// Tag and notebook adds are declared nullable, so null must be handled; tags are removed by
    /// their own Guid.
    /// </summary>
    Task<PortalNoteTag?> AddNoteTagAsync(Guid noteId, string tag, CancellationToken ct = default);
    Task<bool> RemoveNoteTagAsync(Guid tagId, CancellationToken ct = default);
    /// <summary>
    /// Notebooks are listed by int userId, while GetMyNotesAsync takes no user id.
    /// </summary>
    Task<IReadOnlyList<PortalNoteBook>> GetNoteBooksAsync(int userId, CancellationToken ct = default);
    Task<PortalNoteBook?> AddNoteBookAsync(PortalNoteBook book, CancellationToken ct = default);
    Task<PortalNoteBook?> UpdateNoteBookAsync(PortalNoteBook book, CancellationToken ct = default);
    Task<bool> RemoveNoteBookAsync(Guid bookId, CancellationToken ct = default);
    /// <summary>
    /// Assignment takes a NoteBookAssignRequest object rather than ids.
    /// </summary>
    Task<bool> AssignNotesToBookAsync(NoteBookAssignRequest request, CancellationToken ct = default);

    // ---------------- Customers / projects ----------------
    Task<IReadOnlyList<PortalCustomer>> GetMyCompanies2Async(int userId, long accountId, CancellationToken ct = default);
    Task<PortalProject> AddProjectAsync(AddProjectRequest request, CancellationToken ct = default);
    /// <summary>
    /// Detail comes back as an untyped JsonObject, the same type UpdateProjectAsync accepts, so a
    /// caller can edit the returned object and send it back.
    /// </summary>
    Task<System.Text.Json.Nodes.JsonObject?> GetProjectDetailAsync(int groupId, CancellationToken ct = default);
    Task<string> UpdateProjectAsync(System.Text.Json.Nodes.JsonObject group, CancellationToken ct = default);
    Task<IReadOnlyList<PortalProjectStaff>> GetProjectStaffAsync(int groupId, CancellationToken ct = default);
    /// <summary>
    /// Members are added or removed by the int group and user pair.
    /// </summary>
    Task<bool> AddProjectMemberAsync(int groupId, int userId, CancellationToken ct = default);
    Task<bool> RemoveProjectMemberAsync(int groupId, int userId, CancellationToken ct = default);
    /// <summary>
    /// Invites are resent by email alone.
    /// </summary>
    Task<bool> ResendClientInviteAsync(string email, CancellationToken ct = default);
    Task<bool> UnassignClientAsync(int clientId, int companyId, CancellationToken ct = default);
    /// <summary>
    /// Unassigning takes client and company ids, while re-adding takes an email and returns int?
    /// that may be null.
    /// </summary>
    Task<int?> ReaddClientAsync(string email, int companyId, CancellationToken ct = default);

    /// <summary>Per-client ticket visibility.</summary>
    Task<IReadOnlyList<ClientTicketVisibility>> GetClientTicketVisibilityAsync(int companyId, CancellationToken ct = default);
    /// <summary>
    /// Visibility is passed as a free string.
    /// </summary>
    Task<bool> SetClientTicketVisibilityAsync(int clientId, int companyId, string visibility, CancellationToken ct = default);

    // ---------------- Ticket lookup / completed tickets ----------------
    /// <summary>Completed ticket lookup.</summary>
    Task<IReadOnlyList<PortalTask>> LookupCompletedTicketsAsync(TicketRequest request, CancellationToken ct = default);

    // ---------------- Task "needs attention" flag ----------------
    Task<bool> SetTaskAttentionAsync(long taskId, int userId, bool state, CancellationToken ct = default);
}
