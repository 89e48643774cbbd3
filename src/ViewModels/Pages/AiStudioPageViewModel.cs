/*
 * Backs the AI Studio page by loading the user's AI threads, scheduled AI jobs, media catalog and
 * account token figures from the portal API, and keeping them in observable collections for the
 * view to bind. Sending a query shows the question at once and builds a request from the current
 * option properties. It then appends the portal's replies and, if none of them is an AI reply,
 * polls the thread history every three seconds for up to two minutes. Thread, job and media
 * commands call the portal first and then mirror the result in the local collections. Clipboard
 * and file-picker work goes through delegate hooks the view assigns, and copy and upload do
 * nothing while those hooks are null. Token usage and allowance feed a computed percentage and
 * summary line that are refreshed whenever either value changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Markdig;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// AI Studio page: threads + query history (<see cref="IPortalApi.GetAiThreadsByUserAsync"/>,
/// <see cref="IPortalApi.GetAiThreadHistoryAsync"/>), module selection, query options (notes/tasks/knowledge,
/// time logs, costs, log date range, note type + notebooks), instructions, response style, AI engine, error
/// handling. Scheduled jobs (<see cref="IPortalApi.GetScheduledAiJobsAsync"/>, <see cref="IPortalApi.AddAiJobAsync"/>,
/// <see cref="IPortalApi.CancelAiJobAsync"/>, <see cref="IPortalApi.RescheduleAiJobAsync"/>).
/// </summary>
public sealed partial class AiStudioPageViewModel : PageViewModel
{
    /// <summary>
    /// Portal client used for every server read and write on this page.
    /// </summary>
    private readonly IPortalApi _portal;
    /// <summary>
    /// Source of the signed-in user; most commands return early and do nothing when User is null.
    /// </summary>
    private readonly AuthState _auth;

    public AiStudioPageViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    public override string NavKey => "aistudio";
    public override string Title => "AI Studio";

    /// <summary>
    /// Query box text; SendAsync trims and clears it, while ScheduleJobAsync reads it and leaves it
    /// in place.
    /// </summary>
    [ObservableProperty] private string _aiQuery = string.Empty;
    /// <summary>
    /// True while a send is running; SendAsync ignores new sends until its finally block resets
    /// this.
    /// </summary>
    [ObservableProperty] private bool _isThinking;
    [ObservableProperty] private bool _isLoadingThreads;
    [ObservableProperty] private bool _isLoadingChat;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _chatError;
    /// <summary>
    /// Thread whose history fills Messages; when null, a send goes out with Guid.Empty as its
    /// thread id and adopts any id the portal returns.
    /// </summary>
    [ObservableProperty] private AiThreadItem? _activeThread;

    /// <summary>
    /// Holds only portal threads whose Module starts with "thread_" (case-insensitive), newest
    /// first.
    /// </summary>
    public ObservableCollection<AiThreadItem> Threads { get; } = new();
    /// <summary>
    /// Chat transcript for the active thread, rebuilt from history on selection and appended to
    /// during sends.
    /// </summary>
    public ObservableCollection<AiChatMessage> Messages { get; } = new();

    // --- Module / engine / options ---
    [ObservableProperty] private string _currentModule = "tasks";
    /// <summary>
    /// The chosen engine name is passed unchanged as AiQueryRequest.AiEngine.
    /// </summary>
    public IReadOnlyList<string> AiEngines { get; } = new[] { "gemini", "openai" };
    [ObservableProperty] private string _aiEngine = "gemini";
    /// <summary>
    /// The chosen style is passed unchanged as AiQueryRequest.ResponseStyle.
    /// </summary>
    public IReadOnlyList<string> ResponseStyles { get; } = new[] { "Summary", "Detailed", "Bulleted", "Executive" };
    [ObservableProperty] private string _responseStyle = "Summary";
    /// <summary>
    /// The chosen note type is passed unchanged as AiQueryRequest.NoteType.
    /// </summary>
    public IReadOnlyList<string> NoteTypes { get; } = new[] { "allnotes", "notebook", "range" };
    [ObservableProperty] private string _noteType = "allnotes";
    [ObservableProperty] private string _instructions = string.Empty;

    [ObservableProperty] private bool _useNotes;
    [ObservableProperty] private bool _useTasks = true;
    [ObservableProperty] private bool _useKnowledge;
    [ObservableProperty] private bool _includeTimeLogs = true;
    [ObservableProperty] private bool _includeCosts;
    /// <summary>
    /// The default log window covers the seven days before the view model was created; if either
    /// end is cleared, BuildQueryRequest substitutes the same offsets computed at send time.
    /// </summary>
    [ObservableProperty] private DateTime? _logStart = DateTime.Now.AddDays(-7);
    [ObservableProperty] private DateTime? _logEnd = DateTime.Now;

    /// <summary>Notebook multi-select; the selected notebooks are sent with each query.</summary>
    public ObservableCollection<NotebookSelection> Notebooks { get; } = new();

    // --- Scheduled jobs ---
    public ObservableCollection<PortalAiThreadJob> ScheduledJobs { get; } = new();
    [ObservableProperty] private bool _isLoadingJobs;
    [ObservableProperty] private string? _jobsError;
    /// <summary>
    /// Default run time for a new job, one hour after construction; BuildQueryRequest also copies
    /// it into every query request.
    /// </summary>
    [ObservableProperty] private DateTimeOffset _newJobSchedule = DateTimeOffset.Now.AddHours(1);

    /// <summary>
    /// The four loads run in parallel because none depends on another; ConfigureAwait(true) resumes
    /// on the captured context, so collection updates happen there.
    /// </summary>
    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        await Task.WhenAll(
            LoadThreadsAsync(ct),
            LoadScheduledJobsAsync(ct),
            LoadMediaCatalogAsync(ct),
            LoadAccountAsync(ct)).ConfigureAwait(true);
        // Threads are sorted newest first, so this opens the most recent thread when nothing is
        // selected yet.
        if (ActiveThread is null && Threads.Count > 0)
            await SelectThreadAsync(Threads[0]).ConfigureAwait(true);
    }

    /// <summary>
    /// Account-detail read surfacing AI token usage/allowance. Indefinite licences read as 0/0 from the
    /// portal (see <see cref="PlatformAccount"/>) and render as "unlimited" rather than dividing by zero.
    /// </summary>
    [RelayCommand]
    private async Task LoadAccountAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;
        try
        {
            // A null account leaves the previous token figures in place.
            var account = await _portal.GetAccountDetailAsync(user.PlatformAccountId, ct).ConfigureAwait(true);
            if (account is null) return;
            // Each assignment fires the generated change hook, which recomputes the percentage and
            // summary.
            AiTokenAllowance = account.AiTokenAllowance;
            AiTokenUsage = account.AiTokenUsage;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures here are only reported; no error text is shown on the page.
            ErrorReporter.Capture("AiStudio.LoadAccount", ex);
        }
    }

    [RelayCommand]
    private async Task LoadThreadsAsync(CancellationToken ct)
    {
        var user = _auth.User; if (user is null) return;
        // Clears any earlier error before the new attempt.
        IsLoadingThreads = true; ErrorMessage = null;
        try
        {
            // The list is cleared only after the fetch succeeds, so a failed load keeps the old
            // threads on screen.
            var all = await _portal.GetAiThreadsByUserAsync(user.IntUserID, user.PlatformAccountId, ct).ConfigureAwait(true);
            Threads.Clear();
            foreach (var t in all
                .Where(t => (t.Module ?? string.Empty).StartsWith("thread_", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(t => t.CreateDate))
                Threads.Add(new AiThreadItem(t));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = $"Couldn't load threads: {ex.Message}";
            ErrorReporter.Capture("AiStudio.LoadThreads", ex);
        }
        finally { IsLoadingThreads = false; }
    }

    [RelayCommand]
    private async Task SelectThreadAsync(AiThreadItem thread)
    {
        if (thread is null) return;
        ActiveThread = thread;
        // Switches to the thread's module so later sends use it; a thread with a null module keeps
        // the current one.
        CurrentModule = thread.Source.Module ?? CurrentModule;
        // History loading gets no cancellation token, so it runs to completion even if the page is
        // left.
        await LoadHistoryAsync(thread.Source.ThreadId, thread.Source.Module, CancellationToken.None).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task NewThreadAsync(CancellationToken ct)
    {
        var user = _auth.User; if (user is null) return;
        // The thread is seeded locally with a fresh Guid; if AddAiThreadAsync returns null, the
        // seed itself is listed so the new thread still appears.
        var seed = new PortalAiThread
        {
            ThreadId = Guid.NewGuid(),
            Title = $"New Thread {DateTimeOffset.Now:MM/dd HH:mm}",
            Module = CurrentModule,
            StaffId = user.IntUserID,
            AccountId = user.PlatformAccountId,
            Status = "ACTIVE",
            CreateDate = DateTimeOffset.UtcNow,
        };
        var created = new AiThreadItem(await _portal.AddAiThreadAsync(seed, ct).ConfigureAwait(true) ?? seed);
        // Inserted at the top to keep the newest-first order.
        Threads.Insert(0, created);
        ActiveThread = created;
        // A new thread has no history, so the transcript is only cleared rather than loaded.
        Messages.Clear();
    }

    [RelayCommand]
    private async Task RenameThreadAsync(AiThreadItem? item)
    {
        if (item is null) return;
        // Copies the wrapper's Title onto the portal record before saving it.
        item.Source.Title = item.Title;
        await _portal.UpdateAiThreadAsync(item.Source, CancellationToken.None).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task ArchiveThreadAsync(AiThreadItem? item)
    {
        if (item is null) return;
        // Archiving is a status update on the record; the local removal follows once the update
        // call returns.
        item.Source.Status = "ARCHIVED";
        await _portal.UpdateAiThreadAsync(item.Source, CancellationToken.None).ConfigureAwait(true);
        Threads.Remove(item);
        // If the archived thread was open, the chat pane and its error are emptied.
        if (ActiveThread == item) { ActiveThread = null; ChatError = null; Messages.Clear(); }
    }

    private async Task LoadHistoryAsync(Guid threadId, string? module, CancellationToken ct)
    {
        // The transcript is cleared first, so a failed or null lookup leaves an empty pane.
        IsLoadingChat = true; ChatError = null; Messages.Clear();
        try
        {
            // Falls back to CurrentModule when the thread carries no module.
            var lookup = new AiThreadLookupRequest { Module = module ?? CurrentModule, Days = -3650, ThreadId = threadId };
            var thread = await _portal.GetAiThreadHistoryAsync(lookup, ct).ConfigureAwait(true);
            if (thread is null) return;
            // Each stored request becomes up to two messages: its prompt as "user" and its outcome
            // as "ai", in creation order. Blank parts are skipped, so a pending request shows only
            // the question.
            foreach (var req in thread.Requests.OrderBy(r => r.CreateDate))
            {
                if (!string.IsNullOrWhiteSpace(req.Prompt)) Messages.Add(new AiChatMessage("user", req.Prompt, req.CreateDate));
                if (!string.IsNullOrWhiteSpace(req.Outcome)) Messages.Add(new AiChatMessage("ai", req.Outcome, req.CompleteDate));
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ChatError = "Could not load this thread. Please try again.";
            ErrorReporter.Capture("AiStudio.LoadHistory", ex);
        }
        finally { IsLoadingChat = false; }
    }

    [RelayCommand]
    private async Task SendAsync(CancellationToken ct)
    {
        // Skips the send when there is no user, the text is blank, or a send is already running.
        var user = _auth.User; if (user is null || string.IsNullOrWhiteSpace(AiQuery) || IsThinking) return;
        var question = AiQuery.Trim();
        // Guid.Empty means there is no thread yet; the replies may supply one.
        var threadId = ActiveThread?.Source.ThreadId ?? Guid.Empty;
        // The question is shown and the box cleared before the network call, so the chat updates
        // immediately.
        Messages.Add(new AiChatMessage("user", question, DateTimeOffset.Now));
        AiQuery = string.Empty;
        IsThinking = true; ChatError = null;

        try
        {
            var request = BuildQueryRequest(user, question, threadId);
            var replies = await _portal.AiKnowledgeQueryAsync(request, ct).ConfigureAwait(true);
            bool gotAi = false;
            foreach (var reply in replies)
            {
                // A reply with a null Type is treated as "ai", and a default date is replaced with
                // the current time.
                Messages.Add(new AiChatMessage(reply.Type ?? "ai", reply.Message ?? string.Empty,
                    reply.Date == default ? DateTimeOffset.Now : reply.Date));
                if (string.Equals(reply.Type ?? "ai", "ai", StringComparison.OrdinalIgnoreCase)) gotAi = true;
                // The first non-empty reply thread id is adopted when none was known. For example,
                // a send with no active thread starts with Guid.Empty, a reply carries id X, and X
                // is then used for the reload and for polling.
                if (threadId == Guid.Empty && reply.ThreadId != Guid.Empty) threadId = reply.ThreadId;
            }
            // Reloads the threads so a thread the portal just created appears in the list and
            // becomes active.
            if (ActiveThread is null && threadId != Guid.Empty)
            {
                await LoadThreadsAsync(ct).ConfigureAwait(true);
                ActiveThread = Threads.FirstOrDefault(t => t.Source.ThreadId == threadId);
            }
            // The portal can return no AI reply while still processing the request; poll the thread's
            // history for the matching request's outcome.
            if (!gotAi && threadId != Guid.Empty)
                await PollForAiResponseAsync(threadId, question, ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ChatError = $"AI request failed: {ex.Message}";
            ErrorReporter.Capture("AiStudio.Send", ex);
        }
        finally
        {
            // The token figures are refreshed without awaiting, since a query uses tokens;
            // LoadAccountAsync catches its own non-cancellation failures.
            IsThinking = false;
            _ = LoadAccountAsync(CancellationToken.None);
        }
    }

    private async Task PollForAiResponseAsync(Guid threadId, string prompt, CancellationToken ct)
    {
        // Checks every 3 seconds until two minutes have passed, about 40 checks at most. The delay
        // comes before each check, so the first one runs three seconds after the send.
        var deadline = DateTimeOffset.UtcNow.AddMinutes(2);
        var delay = TimeSpan.FromSeconds(3);
        while (DateTimeOffset.UtcNow < deadline && !ct.IsCancellationRequested)
        {
            // Cancellation during the wait ends polling quietly, without setting ChatError.
            try { await Task.Delay(delay, ct).ConfigureAwait(true); } catch (OperationCanceledException) { return; }
            PortalAiThread? refreshed;
            try
            {
                // Uses the same lookup as LoadHistoryAsync, but always with the current module.
                var lookup = new AiThreadLookupRequest { Module = CurrentModule, Days = -3650, ThreadId = threadId };
                refreshed = await _portal.GetAiThreadHistoryAsync(lookup, ct).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                ErrorReporter.Capture("AiStudio.PollHistory", ex);
                // A failed fetch is reported and retried on the next tick instead of ending the
                // poll.
                continue;
            }
            if (refreshed is null) continue;
            // Matches on exact (ordinal) prompt text; if the same question was asked more than
            // once, the most recently completed request wins.
            var match = refreshed.Requests
                .Where(r => string.Equals(r.Prompt, prompt, StringComparison.Ordinal))
                .OrderByDescending(r => r.CompleteDate)
                .FirstOrDefault();
            // A match with a blank outcome is still in progress, so polling continues.
            if (match is not null && !string.IsNullOrWhiteSpace(match.Outcome))
            {
                Messages.Add(new AiChatMessage("ai", match.Outcome,
                    match.CompleteDate == default ? DateTimeOffset.Now : match.CompleteDate));
                return;
            }
        }
        // Reached when the deadline passes, or when the loop exits because the token was cancelled
        // between checks.
        ChatError = "AI is still working. Reselect the thread in a moment to pick up the response.";
    }

    /// <summary>
    /// Maps page state to a request. Notebooks carries the BookIds of ticked entries only, so it is
    /// an empty list when none are ticked.
    /// </summary>
    private AiQueryRequest BuildQueryRequest(LoginToken user, string question, Guid threadId) => new()
    {
        AiEngine = AiEngine,
        Query = question,
        Module = CurrentModule,
        ThreadModule = CurrentModule,
        ThreadId = threadId,
        AccountId = user.PlatformAccountId,
        UserId = user.IntUserID,
        UseNotes = UseNotes,
        UseTasks = UseTasks,
        UseKnowledge = UseKnowledge,
        UseLogActivity = IncludeTimeLogs,
        IncludeCosts = IncludeCosts,
        LogStart = LogStart is { } s ? new DateTimeOffset(s) : DateTimeOffset.Now.AddDays(-7),
        LogEnd = LogEnd is { } e ? new DateTimeOffset(e) : DateTimeOffset.Now,
        NoteType = NoteType,
        Notebooks = Notebooks.Where(n => n.Selected).Select(n => n.BookId).ToList(),
        Instructions = Instructions,
        ResponseStyle = ResponseStyle,
        IncludeTimeLogs = IncludeTimeLogs,
        ScheduleDate = NewJobSchedule,
    };

    [RelayCommand]
    private async Task LoadScheduledJobsAsync(CancellationToken ct)
    {
        var user = _auth.User; if (user is null) return;
        IsLoadingJobs = true; JobsError = null;
        try
        {
            // Jobs are requested by account and user for the signed-in user.
            var jobs = await _portal.GetScheduledAiJobsAsync(user.PlatformAccountId, user.IntUserID, ct).ConfigureAwait(true);
            ScheduledJobs.Clear();
            // Jobs are listed with the earliest schedule date first.
            foreach (var job in jobs.OrderBy(j => j.ScheduleDate)) ScheduledJobs.Add(job);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            JobsError = $"Couldn't load scheduled jobs: {ex.Message}";
            ErrorReporter.Capture("AiStudio.LoadJobs", ex);
        }
        finally { IsLoadingJobs = false; }
    }

    /// <summary>Schedules the current query text for the chosen time.</summary>
    [RelayCommand]
    private async Task ScheduleJobAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null || string.IsNullOrWhiteSpace(AiQuery)) return;
        // A scheduled job attaches to the open thread, or to Guid.Empty when none is open.
        var threadId = ActiveThread?.Source.ThreadId ?? Guid.Empty;
        var request = BuildQueryRequest(user, AiQuery.Trim(), threadId);
        request.ScheduleDate = NewJobSchedule;
        var job = await _portal.AddAiJobAsync(request, ct).ConfigureAwait(true);
        // The new job is appended without re-sorting, so the order can differ from the next full
        // load until then.
        if (job is not null) ScheduledJobs.Add(job);
    }

    [RelayCommand]
    private async Task CancelJobAsync(PortalAiThreadJob? job)
    {
        if (job is null) return;
        // The job is removed locally only when the portal reports the cancel succeeded.
        var ok = await _portal.CancelAiJobAsync(job.JobId, CancellationToken.None).ConfigureAwait(true);
        if (ok) ScheduledJobs.Remove(job);
    }

    [RelayCommand]
    private async Task RescheduleJobAsync(PortalAiThreadJob? job)
    {
        if (job is null) return;
        // Sends the job with its current edits; the local list is neither replaced nor re-sorted
        // afterwards.
        await _portal.RescheduleAiJobAsync(job, CancellationToken.None).ConfigureAwait(true);
    }

    // --- Media catalog ---------------

    public ObservableCollection<PortalMediaCatalogItem> MediaCatalog { get; } = new();
    [ObservableProperty] private bool _isLoadingMedia;
    [ObservableProperty] private string? _mediaError;
    [ObservableProperty] private PortalMediaCatalogItem? _selectedMedia;
    [ObservableProperty] private bool _isUploadingMedia;

    [RelayCommand]
    private async Task LoadMediaCatalogAsync(CancellationToken ct)
    {
        // The media catalog does not depend on the signed-in user, so there is no user guard here.
        IsLoadingMedia = true; MediaError = null;
        try
        {
            var items = await _portal.GetMediaCatalogAsync(ct).ConfigureAwait(true);
            MediaCatalog.Clear();
            // Items are listed newest first, which matches where uploads get inserted.
            foreach (var item in items.OrderByDescending(i => i.CreateDate)) MediaCatalog.Add(item);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            MediaError = $"Couldn't load media catalog: {ex.Message}";
            ErrorReporter.Capture("AiStudio.LoadMedia", ex);
        }
        finally { IsLoadingMedia = false; }
    }

    [RelayCommand]
    private async Task SaveMediaAsync(PortalMediaCatalogItem? item)
    {
        if (item is null) return;
        // A null result leaves the list unchanged; otherwise the returned record replaces the
        // edited one at the same index.
        var saved = await _portal.UpdateMediaCatalogAsync(item, CancellationToken.None).ConfigureAwait(true);
        if (saved is null) return;
        var idx = MediaCatalog.IndexOf(item);
        if (idx >= 0) MediaCatalog[idx] = saved;
    }

    [RelayCommand]
    private async Task RemoveMediaAsync(PortalMediaCatalogItem? item)
    {
        if (item is null) return;
        // The item is removed locally only when the portal confirms the removal.
        var removed = await _portal.RemoveMediaCatalogAsync(item.MediaId, CancellationToken.None).ConfigureAwait(true);
        if (removed) MediaCatalog.Remove(item);
    }

    /// <summary>
    /// Per-message copy: places the message's markdown source plus an HTML rendering (Markdig) on the
    /// clipboard, or plain text only when no HTML hook is wired.
    /// </summary>
    [RelayCommand]
    private async Task CopyMessageAsync(AiChatMessage? message)
    {
        // Empty messages have nothing to copy.
        if (message is null || string.IsNullOrEmpty(message.Text)) return;
        try
        {
            // The HTML hook is preferred over plain text; when neither hook is set, copying does
            // nothing.
            if (SetClipboardHtmlAsync is not null)
            {
                var html = RenderHtml(message.Text);
                await SetClipboardHtmlAsync(html, message.Text).ConfigureAwait(true);
            }
            else if (SetClipboardTextAsync is not null)
            {
                await SetClipboardTextAsync(message.Text).ConfigureAwait(true);
            }
        }
        catch (Exception ex)
        {
            // Every exception, including cancellation, is caught and only reported, so a clipboard
            // failure never reaches the command.
            ErrorReporter.Capture("AiStudio.CopyMessage", ex);
        }
    }

    [RelayCommand]
    private async Task SaveAsNoteAsync(AiChatMessage? message)
    {
        var user = _auth.User;
        // Needs a non-empty message and a signed-in user to build the note.
        if (message is null || string.IsNullOrEmpty(message.Text) || user is null) return;
        try
        {
            // The note body is the Markdig HTML of the message, not its raw markdown.
            var html = RenderHtml(message.Text);
            var note = new PortalNote
            {
                AccountId = user.PlatformAccountId,
                CreatorId = user.IntUserID,
                Title = $"AI Studio Note: {DateTimeOffset.Now:MM/dd/yyyy hh:mm tt}",
                Note = html,
                CreateDate = DateTimeOffset.Now,
                Knowledge = false,
                CreateSummary = false,
                AssignedUsers = new List<object>(),
            };
            var saved = await _portal.AddNoteAsync(note, CancellationToken.None).ConfigureAwait(true);
            // The result is shown through ChatError; a null return still reports a generic saved
            // message.
            ChatError = saved is null ? "Saved to notes." : $"Saved to notes: {saved.Title}";
        }
        catch (Exception ex)
        {
            ChatError = $"Save to notes failed — {ex.Message}";
            ErrorReporter.Capture("AiStudio.SaveAsNote", ex);
        }
    }

    /// <summary>
    /// Built once and shared by all instances, since the pipeline settings never change.
    /// </summary>
    private static readonly Markdig.MarkdownPipeline _markdownPipeline = new Markdig.MarkdownPipelineBuilder()
        .UseAdvancedExtensions()
        .Build();

    /// <summary>
    /// A null input renders as an empty HTML string.
    /// </summary>
    private static string RenderHtml(string markdown)
    {
        return Markdig.Markdown.ToHtml(markdown ?? string.Empty, _markdownPipeline);
    }

    // --- Media catalog upload + token-usage display -------

    /// <summary>
    /// File-picker host hook supplied by the view. Returns the chosen local path, or null/empty on cancel.
    /// Host-dependent APIs (dialogs) stay out of the ViewModel.
    /// </summary>
    public Func<CancellationToken, Task<string?>>? PickFileAsync { get; set; }

    /// <summary>Clipboard write hook for plain text, used by per-message copy buttons.</summary>
    public Func<string, Task>? SetClipboardTextAsync { get; set; }

    /// <summary>
    /// Clipboard write hook that takes a pre-rendered HTML body and the markdown source as plain text, so
    /// rich paste targets receive formatted text and text-only targets fall back to the plain text.
    /// </summary>
    public Func<string, string, Task>? SetClipboardHtmlAsync { get; set; }

    [ObservableProperty] private int _aiTokenUsage;
    [ObservableProperty] private int _aiTokenAllowance;
    /// <summary>
    /// Set only by RecomputeTokenPercentage, so it always follows the latest usage and allowance
    /// values.
    /// </summary>
    [ObservableProperty] private double _aiTokenPercentage;

    /// <summary>Tokens left on the account's plan.</summary>
    public int AiTokensRemaining => Math.Max(0, AiTokenAllowance - AiTokenUsage);

    /// <summary>
    /// Human-readable line for the page header — "unlimited" for indefinite licences (allowance reads 0/0
    /// from the portal, see <see cref="PlatformAccount"/>), otherwise e.g. "AI tokens: 42 of 10,000 left (1%
    /// used)". Percentage rounds UP so 0.2% usage reads "1% used" rather than a misleading "0% used".
    /// </summary>
    public string AiTokenSummary => AiTokenAllowance <= 0
        ? "AI tokens: unlimited"
        : $"AI tokens: {AiTokensRemaining:N0} of {AiTokenAllowance:N0} left ({AiTokenPercentage:F0}% used)";

    /// <summary>
    /// True only for capped plans; indefinite licences read 0 and fall into the unlimited branch.
    /// </summary>
    public bool HasTokenAllowance => AiTokenAllowance > 0;

    private void RecomputeTokenPercentage()
    {
        // Usage 20 of 10,000 gives 0.2, which rounds up to 1. Usage 12,000 of 10,000 gives 120,
        // which is capped at 100. An allowance of 0 gives 0 with no division.
        AiTokenPercentage = AiTokenAllowance > 0
            ? Math.Min(100, Math.Ceiling((double)AiTokenUsage / AiTokenAllowance * 100))
            : 0;
        // These computed properties have no generated notifications, so they are raised here by
        // hand whenever the inputs change.
        OnPropertyChanged(nameof(AiTokensRemaining));
        OnPropertyChanged(nameof(AiTokenSummary));
        OnPropertyChanged(nameof(HasTokenAllowance));
    }

    /// <summary>
    /// Both generated hooks route to the same recompute, so changing either value refreshes all
    /// derived display values.
    /// </summary>
    partial void OnAiTokenUsageChanged(int value) => RecomputeTokenPercentage();
    partial void OnAiTokenAllowanceChanged(int value) => RecomputeTokenPercentage();

    /// <summary>Picks a local file via the host hook and uploads it as a media-catalog item.</summary>
    [RelayCommand]
    private async Task UploadMediaAsync(CancellationToken ct)
    {
        // Without a picker hook, upload does nothing.
        if (PickFileAsync is null) return;
        var path = await PickFileAsync(ct).ConfigureAwait(true);
        // A cancelled pick (null or blank path) leaves all state unchanged.
        if (string.IsNullOrWhiteSpace(path)) return;

        IsUploadingMedia = true; MediaError = null;
        try
        {
            // The file name without extension becomes the item name. Uploads are always AI-enabled
            // with no description.
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            var created = await _portal.UploadMediaCatalogAsync(path, name, description: null,
                    aiEnabled: true, ct).ConfigureAwait(true);
            // The new item goes to the top to match the newest-first order; a null result is shown
            // as an error instead.
            if (created is not null) MediaCatalog.Insert(0, created);
            else MediaError = "Upload failed. Try again or check the file format.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            MediaError = $"Upload failed: {ex.Message}";
            ErrorReporter.Capture("AiStudio.UploadMedia", ex);
        }
        finally { IsUploadingMedia = false; }
    }
}
