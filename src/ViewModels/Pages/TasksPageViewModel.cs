/*
 * Loads an account's task list through HybridDataService, keeps the full set in a private list,
 * and exposes a filtered, sorted view for binding. OnNavigatedToAsync, which also runs from the
 * refresh command and after writes, replaces the master list. Any change to the search text, the
 * status or the list itself reruns ApplyFilter to rebuild Tasks. Updates and deletes made
 * elsewhere are merged locally through ApplyUpdate and ApplyDelete. Editing and creation are
 * handed to subscribers of EditRequested and NewRequested.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

public sealed partial class TasksPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    private readonly ResponseCache _cache;
    private readonly AppSettings _settings;
    /// <summary>
    /// Master copy of every loaded task; Tasks only holds the filtered, capped subset rebuilt from
    /// it, so changes must go here and then through ApplyFilter.
    /// </summary>
    private readonly List<PortalTask> _all = new();

    public TasksPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid, ResponseCache cache, AppSettings settings)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
        _cache = cache;
        _settings = settings;
        Tasks = new ObservableCollection<PortalTask>();

        // "All" turns the status filter off; the other values are matched case-insensitively
        // against each task's Status.
        StatusOptions =
        [
            "All", "backlog", "new", "inprogress", "pendingreview", "testing",
            "waitingcustomer", "waitingteammember", "inreview", "onhold", "cancelled", "completed",
        ];
    }

    public override string NavKey => "tasks";
    public override string Title => "Tasks";
    public ObservableCollection<PortalTask> Tasks { get; }
    public IReadOnlyList<string> StatusOptions { get; }

    public event EventHandler<PortalTask>? EditRequested;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string _selectedStatus = "All";
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _filteredCount;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        // When signed out, nothing loads and the current list stays as it is.
        if (user is null)
            return;

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            await _hybrid.LoadListAsync(
                CacheKey(user),
                token => _portal.GetAccountTasksAsync(user.PlatformAccountId, token),
                (tasks, _) =>
                {
                    _all.Clear();
                    _all.AddRange(tasks);
                    TotalCount = _all.Count;
                    ApplyFilter();
                    // Clears the busy flag as soon as rows are delivered rather than waiting for
                    // the finally block.
                    IsLoading = false;
                },
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded by the filter and reaches the caller; other failures only
            // set this message, and finally still resets IsLoading.
            ErrorMessage = "Couldn't load tasks.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Client-side filter over the cached account-wide task list — pinned
    // first, then by priority rank, then most recently active. Bounded at
    // 500 rows for scroll performance.
    private void ApplyFilter()
    {
        var q = SearchText?.Trim();
        var rows = (IEnumerable<PortalTask>)_all;
        if (!string.Equals(SelectedStatus, "All", StringComparison.OrdinalIgnoreCase))
            rows = rows.Where(t => string.Equals(t.Status, SelectedStatus, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(q))
        {
            // A task matches if any of the four fields contains the trimmed query, ignoring case,
            // and null fields count as no match; for example, "  bug " searches for "bug".
            rows = rows.Where(t =>
                (t.Task?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.Description?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.GroupName?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.Creator?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false));
        }
        rows = rows.OrderByDescending(t => t.Pinned).ThenByDescending(t => t.PriorityRank).ThenByDescending(t => t.LastLogDate);

        Tasks.Clear();
        foreach (var t in rows.Take(500))
            Tasks.Add(t);
        // Counts only the displayed rows, so with 730 matches FilteredCount is 500 while
        // TotalCount still reports the whole list.
        FilteredCount = Tasks.Count;
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();
    partial void OnSelectedStatusChanged(string value) => ApplyFilter();

    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct) => await OnNavigatedToAsync(ct).ConfigureAwait(true);

    [RelayCommand]
    private void Edit(PortalTask task)
    {
        // A null command parameter raises nothing.
        if (task is not null)
            EditRequested?.Invoke(this, task);
    }

    public void ApplyUpdate(PortalTask updated)
    {
        // Matches by TaskId: a known task is replaced in place and an unknown one is appended, so
        // this also works as an insert.
        var idx = _all.FindIndex(t => t.TaskId == updated.TaskId);
        if (idx >= 0) _all[idx] = updated;
        else _all.Add(updated);
        TotalCount = _all.Count;
        ApplyFilter();
    }

    public event EventHandler? NewRequested;

    [RelayCommand]
    private void NewTask() => NewRequested?.Invoke(this, EventArgs.Empty);

    public void ApplyDelete(long taskId)
    {
        // An id that is not in the list removes nothing, but the counts and the view are still
        // refreshed.
        _all.RemoveAll(t => t.TaskId == taskId);
        TotalCount = _all.Count;
        ApplyFilter();
    }

    // Post-write refresh: re-persist the cache after a create/update so the
    // next offline launch sees the writes, then repull a fresh query.
    public async Task RefreshAfterWriteAsync()
    {
        var user = _auth.User;
        if (user is not null && _settings.EnableOfflineHybridMode)
        {
            // The cache is rewritten only in offline hybrid mode, and a failed write is swallowed
            // so the reload below still runs.
            try { await _cache.SetListAsync(CacheKey(user), _all.ToList(), CancellationToken.None).ConfigureAwait(true); }
            catch { /* best-effort */ }
        }
        await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
    }

    /// <summary>
    /// Keyed by both the account id and the user id, so users sharing an account keep separate
    /// cached lists.
    /// </summary>
    private static string CacheKey(LoginToken user) => $"account-tasks:{user.PlatformAccountId}:{user.IntUserID}";
}
