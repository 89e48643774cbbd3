using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// The team tab: a read-only roster plus the live "work in progress" strip. Picking a member drops into a detail
/// view (same page) that lazy-loads that member's activity-by-service breakdown, stats, and currently active (pinned)
/// tasks. Summary and work-in-progress are SWR-cached per account (the WiP strip also polls every 20 seconds while the
/// page is open); a member's sub-data is fetched live each time they're selected.
/// </summary>
public sealed partial class TeamPageViewModel : PageViewModel
{
    private static readonly TimeSpan WorkInProgressPoll = TimeSpan.FromSeconds(20);

    private readonly IPortalApi cgm;
    private readonly AuthState cgn;
    private readonly HybridDataService cgo;
    private readonly TimeProvider cgp;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>Guards against opening more than one task at a time.</summary>
    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private int _selectedTabIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WorkInProgressHeader))]
    private int _workInProgressCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMember), nameof(IsOverview))]
    private PortalTeamSummary? _selectedMember;

    [ObservableProperty]
    private bool _isLoadingMember;

    /// <summary>The sum of this member's activity-by-service breakdown across all time, as a display string; "—" until it loads (or there's nothing to load).</summary>
    [ObservableProperty]
    private string _lifetimeHours;

    [ObservableProperty]
    private PortalPersonStats? _memberStats;

    /// <summary>
    /// Owns the current selection's load. It is replaced, and the old one cancelled, on every
    /// change of SelectedMember.
    /// </summary>
    private CancellationTokenSource? _memberCts;

    /// <summary>"<c>Active Work In Progress (N)</c>", for the section header.</summary>
    public string WorkInProgressHeader => $"Active Work In Progress ({WorkInProgressCount})";

    /// <summary>The read-only roster, ordered by name.</summary>
    public ObservableCollection<PortalTeamSummary> Members { get; }

    /// <summary>Everything currently in flight, for the "Active Work In Progress" strip, ordered by user name.</summary>
    public ObservableCollection<PortalWorkInProgress> WorkInProgress { get; }

    /// <summary>True once a member is selected (the detail view is showing).</summary>
    public bool HasMember => SelectedMember is not null;

    /// <summary>True while no member is selected; the inverse of <see cref="HasMember"/>.</summary>
    public bool IsOverview => SelectedMember is null;

    public ObservableCollection<ActivityHoursBar> MemberActivity { get; }

    public ObservableCollection<PortalTask> MemberFocusTasks { get; }

    public TeamPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid, TimeProvider clock)
    {
        cgm = portal;
        cgn = auth;
        cgo = hybrid;
        cgp = clock;
        Members = [];
        WorkInProgress = [];
        _lifetimeHours = "—";
        MemberActivity = [];
        MemberFocusTasks = [];
    }

    public override string NavKey => "team";

    public override string Title => "Team";

    /// <summary>
    /// Requests that the shell show a full task view for the given <see cref="PortalTask"/>.
    /// </summary>
    public event EventHandler<PortalTask>? OpenTaskRequested;

    /// <summary>Loads the team data and starts the live "work in progress" poll for the rest of the visit (see <see cref="PollWorkInProgressAsync"/>).</summary>
    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        // Without a signed-in user, nothing is loaded and no poll starts.
        LoginToken? user = cgn.User;
        if (user is null)
        {
            return;
        }

        // The initial load finishes before the poll starts, so the first tick comes 20 seconds
        // after loading ends.
        await LoadAsync(ct).ConfigureAwait(true);
        _ = PollWorkInProgressAsync(user.PlatformAccountId, ct);
    }

    private async Task LoadAsync(CancellationToken ct)
    {
        LoginToken? user = cgn.User;
        if (user is null)
        {
            return;
        }

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // Summary and work-in-progress refresh concurrently.
            await Task.WhenAll(
                cgo.LoadListAsync<PortalTeamSummary>(
                    $"team-summary:{user.PlatformAccountId}",
                    tkn => cgm.GetTeamSummaryAsync(user.PlatformAccountId, tkn),
                    (rows, _) =>
                    {
                        // Clearing before refilling makes each delivery replace the roster rather
                        // than append to it.
                        Members.Clear();
                        foreach (PortalTeamSummary row in rows.OrderBy(r => r.UserName, StringComparer.OrdinalIgnoreCase))
                        {
                            Members.Add(row);
                        }

                        // Hides the page spinner once summary rows are delivered, without waiting
                        // for the work-in-progress load. The finally block clears it again in
                        // every case.
                        IsLoading = false;
                    },
                    ct),
                LoadWorkInProgressAsync(user.PlatformAccountId, ct)).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load team activity.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private Task LoadWorkInProgressAsync(long accountId, CancellationToken ct) =>
        cgo.LoadListAsync<PortalWorkInProgress>(
            $"team-wip:{accountId}",
            tkn => cgm.GetWorkInProgressAsync(accountId, tkn),
            (rows, _) =>
            {
                WorkInProgress.Clear();
                foreach (PortalWorkInProgress row in rows.OrderBy(r => r.UserName, StringComparer.OrdinalIgnoreCase))
                {
                    WorkInProgress.Add(row);
                }

                WorkInProgressCount = WorkInProgress.Count;
            },
            ct);

    /// <summary>
    /// While the page is open, silently refresh the "work in progress" strip every <see cref="WorkInProgressPoll"/>, so newly started or stopped timers (and newly pinned tasks) appear without a manual refresh. Stops when the navigation token is cancelled.
    /// </summary>
    private async Task PollWorkInProgressAsync(long accountId, CancellationToken ct)
    {
        try
        {
            using PeriodicTimer timer = new(WorkInProgressPoll, cgp);
            // The injected TimeProvider drives the interval. Cancelling the token makes this wait
            // throw OperationCanceledException, which ends the loop.
            while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(true))
            {
                // Polls call the API directly rather than going through the cached loader, so the
                // "team-wip" cache entry is only updated by LoadAsync.
                IReadOnlyList<PortalWorkInProgress> rows;
                // A failed fetch skips this tick; the strip keeps its rows and the next tick retries.
                try { rows = await cgm.GetWorkInProgressAsync(accountId, ct).ConfigureAwait(true); }
                catch (Exception ex) when (ex is not OperationCanceledException) { continue; }
                WorkInProgress.Clear();
                foreach (PortalWorkInProgress row in rows.OrderBy(r => r.UserName, StringComparer.OrdinalIgnoreCase))
                {
                    WorkInProgress.Add(row);
                }

                WorkInProgressCount = WorkInProgress.Count;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    [RelayCommand]
    private Task RefreshAsync(CancellationToken ct) => LoadAsync(ct);

    /// <summary>Drop from the roster into the member's detail view (header, activity breakdown, stats, active tasks); <see cref="OnSelectedMemberChanged"/> kicks off the sub-data load.</summary>
    [RelayCommand]
    private void ViewMember(PortalTeamSummary? member) => SelectedMember = member;

    /// <summary>Back out of the member's detail view to the team roster.</summary>
    [RelayCommand]
    private void BackToTeam() => SelectedMember = null;

    /// <summary>Lazily loads the selected member's activity-by-service breakdown, stats, and currently active (pinned) tasks — the expensive part of the card, only fetched once someone asks for it.</summary>
    private async Task LoadMemberAsync(int userId, long accountId, CancellationToken ct)
    {
        IsLoadingMember = true;
        try
        {
            Task<IReadOnlyList<InsightsHoursRow>> hoursTask = cgm.GetAllTimeHoursByServiceAsync(userId, accountId, ct);
            Task<PortalPersonStats?> statsTask = cgm.GetPersonStatsAsync(userId, accountId, ct);
            // This member's currently active tasks: scoped to their user id, so a manager sees only what this member themselves has pinned.
            Task<IReadOnlyList<PortalTask>> focusTask = cgm.GetPinnedTasksAsync(accountId, userId, ct);
            await Task.WhenAll(hoursTask, statsTask, focusTask).ConfigureAwait(true);
            // If the selection changed while the fetches were finishing, this drops the old
            // member's results instead of adding them to the new member's collections.
            ct.ThrowIfCancellationRequested();
            // Bars show only rows with a service label, largest first.
            List<InsightsHoursRow> hours = hoursTask.Result.Where(h => !string.IsNullOrWhiteSpace(h.Service)).OrderByDescending(h => h.Hours).ToList();
            // "Lifetime hours" is the raw sum across every response row (blank service included), not just the ones with a label.
            decimal lifetimeHours = hoursTask.Result.Sum(h => h.Hours);
            // The largest labelled row is passed to every bar. It is 0 when no labelled rows
            // exist, and then no bars are added.
            decimal maxHours = hours.Count > 0 ? hours.Max(h => h.Hours) : 0m;
            // Math.Round on a decimal rounds halves to even, so 1234.5 shows as "1,234" and 1235.5
            // as "1,236". The invariant culture always uses a comma for thousands.
            LifetimeHours = Math.Round(lifetimeHours).ToString("N0", CultureInfo.InvariantCulture);
            foreach (InsightsHoursRow row in hours)
            {
                MemberActivity.Add(new ActivityHoursBar(row.Service, row.Hours, maxHours));
            }

            MemberStats = statsTask.Result;
            foreach (PortalTask task in focusTask.Result)
            {
                MemberFocusTasks.Add(task);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            ErrorMessage = "Couldn't load this team member's activity.";
        }
        finally
        {
            // Only clear the spinner if this load wasn't superseded by selecting someone else (which cancels this
            // selection's token before this cleanup) — otherwise the newer selection's own load might still be going
            // with its spinner already switched off too early.
            if (!ct.IsCancellationRequested)
            {
                IsLoadingMember = false;
            }
        }
    }

    [RelayCommand]
    private Task OpenMostImportantTaskAsync(PortalTeamSummary? member)
    {
        // A missing or non-positive id is treated as "no task" and does nothing.
        if (member?.MostImportantTaskId is not { } id || id <= 0)
        {
            return Task.CompletedTask;
        }

        return OpenTaskByIdAsync(id);
    }

    [RelayCommand]
    private Task OpenWorkTaskAsync(PortalWorkInProgress? work)
    {
        if (work is null || work.TaskId <= 0)
        {
            return Task.CompletedTask;
        }

        return OpenTaskByIdAsync(work.TaskId);
    }

    /// <summary>Opens a row of the member detail view's focus strip as a full task view.</summary>
    [RelayCommand]
    private void OpenFocusTask(PortalTask? task)
    {
        if (task is not null)
        {
            // Focus-strip rows are already full tasks, so they open without another fetch.
            OpenTaskRequested?.Invoke(this, task);
        }
    }

    /// <summary>Shared fetch-and-open path used by the "most important task" link and the work-in-progress strip's rows; reports an error and bails on a missing task instead of navigating to a null task.</summary>
    private async Task OpenTaskByIdAsync(long taskId)
    {
        // IsBusy is checked and set before the first await, so a second click during the fetch
        // returns here.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // The fetch ignores navigation cancellation and runs to completion even if the page is
            // left.
            PortalTask? task = await cgm.GetTaskAsync(taskId, CancellationToken.None).ConfigureAwait(true);
            if (task is null)
            {
                ErrorMessage = "Couldn't open the task. It may have been deleted, or the portal is unreachable.";
                return;
            }

            OpenTaskRequested?.Invoke(this, task);
        }
        finally
        {
            // Reset in finally so an exception from the fetch doesn't leave task opening blocked.
            IsBusy = false;
        }
    }

    partial void OnSelectedMemberChanged(PortalTeamSummary? value)
    {
        // Cancel the previous member's load before anything else. Its finally block checks this
        // token to decide whether to clear IsLoadingMember, so a superseded load must already see
        // cancellation by then.
        _memberCts?.Cancel();
        _memberCts?.Dispose();
        _memberCts = null;
        // LoadMemberAsync only appends to these collections, so they are emptied here before every
        // new load. That keeps one member's rows from mixing into another's.
        MemberActivity.Clear();
        MemberFocusTasks.Clear();
        MemberStats = null;
        LifetimeHours = "—";

        // A null member (BackToTeam) or no signed-in user leaves the detail view cleared, with no
        // load running and _memberCts null.
        if (value?.UserId is not { } userId || cgn.User is not { } user)
        {
            return;
        }

        _memberCts = new CancellationTokenSource();
        // The task is discarded, but LoadMemberAsync catches its own exceptions, so a failure
        // surfaces through ErrorMessage.
        _ = LoadMemberAsync((int)userId, user.PlatformAccountId, _memberCts.Token);
    }
}
