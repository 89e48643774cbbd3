/*
 * On each navigation the page sets the greeting, starts four portal queries, and rebuilds the
 * board from the pinned tasks they return. `_focus` holds those tasks and is the only source
 * `BuildColumns` reads. After that, `ApplyUpdate` changes `_focus` in place and rebuilds the
 * board, so an edited task moves or leaves without a reload.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

// The start page: a greeting, three figures (the user's pending tasks, the account's active
// projects, its team size) and the user's focus (pinned) tasks as kanban columns by status.
public sealed partial class DashboardPageViewModel : PageViewModel
{
    // Column title and the statuses it gathers, in board order; closed tasks are not in focus.
    private static readonly (string Title, string[] Statuses)[] Board =
    [
        ("To do", ["backlog", "new"]),
        ("In progress", ["inprogress"]),
        ("In review", ["pendingreview", "testing", "inreview"]),
        ("Waiting", ["waitingcustomer", "waitingteammember", "onhold"]),
    ];

    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Pinned tasks from the last load, plus any tasks passed to `ApplyUpdate` since then. It can
    /// hold tasks the board hides.
    /// </summary>
    private readonly List<PortalTask> _focus = new();

    public DashboardPageViewModel(IPortalApi portal, AuthState auth, TimeProvider clock)
    {
        _portal = portal;
        _auth = auth;
        _clock = clock;
    }

    public override string NavKey => "dashboard";
    public override string Title => "Dashboard";

    public ObservableCollection<KanbanColumn> Columns { get; } = new();

    public event EventHandler<PortalTask>? EditRequested;

    [ObservableProperty] private string _greeting = string.Empty;

    // Null until loaded: the tile shows a spinner meanwhile.
    [ObservableProperty] private int? _pendingTasksCount;
    [ObservableProperty] private int? _activeProjectsCount;
    [ObservableProperty] private int? _teamSize;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _errorMessage;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;

        // Hours 0–11 give "morning", 12–17 "afternoon", and 18–23 "evening", so 17:59 still reads
        // "afternoon". `TrimEnd` removes the dangling ", " when the first name is empty, giving
        // "Good morning".
        var hour = _clock.GetLocalNow().Hour;
        var part = hour < 12 ? "morning" : hour < 18 ? "afternoon" : "evening";
        Greeting = $"Good {part}, {user.StrFirstName}".TrimEnd(',', ' ');

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // All four requests start before the first await, so they run concurrently. If one
            // throws, the counts assigned before it keep their values. The later counts stay as
            // they were, which is null on a first load. The remaining requests are not awaited.
            var pendingTask = _portal.GetMyPendingTasksAsync(user.IntUserID, user.PlatformAccountId, ct);
            var projectsTask = _portal.GetActiveProjectsAsync(user.IntUserID, user.PlatformAccountId, ct);
            var usersTask = _portal.GetAccountUsersAsync(user.PlatformAccountId, ct);
            var focusTask = _portal.GetPinnedTasksAsync(user.PlatformAccountId, user.IntUserID, ct);

            PendingTasksCount = (await pendingTask.ConfigureAwait(true)).Count;
            ActiveProjectsCount = (await projectsTask.ConfigureAwait(true)).Count;
            TeamSize = (await usersTask.ConfigureAwait(true)).Count;
            // `ConfigureAwait(true)` resumes on the captured context, so `_focus` and `Columns`
            // are refilled on it. `BuildColumns` needs the whole list present before it runs.
            _focus.Clear();
            _focus.AddRange(await focusTask.ConfigureAwait(true));
            BuildColumns();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load the dashboard.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Refresh repeats the navigation load with the command's token, so a cancelled refresh ends
    /// quietly instead of showing the error.
    /// </summary>
    [RelayCommand]
    private Task RefreshAsync(CancellationToken ct) => OnNavigatedToAsync(ct);

    [RelayCommand]
    private void EditTask(PortalTask? task)
    {
        if (task is not null) EditRequested?.Invoke(this, task);
    }

    /// <summary>Puts the editor's result in place of the card; a task that left focus leaves the board.</summary>
    public void ApplyUpdate(PortalTask updated)
    {
        // Matching is by `TaskId`, and an unknown task is appended. A task that is no longer
        // `Pinned`, or whose status is in no column (such as a closed one), stays in `_focus` but
        // is left off every column.
        var idx = _focus.FindIndex(t => t.TaskId == updated.TaskId);
        if (idx >= 0) _focus[idx] = updated;
        else _focus.Add(updated);
        BuildColumns();
    }

    private void BuildColumns()
    {
        // Every column is rebuilt as a new `KanbanColumn` rather than patched.
        Columns.Clear();
        foreach (var (title, statuses) in Board)
        {
            // Status matching ignores case, so "InProgress" falls in the "In progress" column.
            // Cards sort by higher `PriorityRank` first, then by earlier `End`.
            var tasks = _focus
                .Where(t => t.Pinned && statuses.Contains(t.Status, StringComparer.OrdinalIgnoreCase))
                .OrderByDescending(t => t.PriorityRank)
                .ThenBy(t => t.End);
            Columns.Add(new KanbanColumn(title, tasks));
        }
    }
}

/// <summary>One column of the dashboard's board.</summary>
public sealed class KanbanColumn
{
    public KanbanColumn(string title, IEnumerable<PortalTask> tasks)
    {
        Title = title;
        // The deferred query from `BuildColumns` is run once here into the column's own
        // collection. `Count` and `IsEmpty` are plain getters that raise no change notification.
        Tasks = new ObservableCollection<PortalTask>(tasks);
    }

    public string Title { get; }
    public ObservableCollection<PortalTask> Tasks { get; }
    public int Count => Tasks.Count;
    public bool IsEmpty => Tasks.Count == 0;
}
