/*
 * Drives a list/detail projects page. It loads the signed-in user's active projects through the
 * hybrid data service into a private master list, then rebuilds the bound Projects collection from
 * that list through the search and open-only filters. Opening a project switches to detail mode
 * and fetches its tasks, which are also kept in full and filtered into Tasks. Creating or editing
 * a project goes through a dialog supplied by the host and then reloads the list. Task edits leave
 * through the EditRequested event and come back through ApplyTaskUpdate.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

public sealed partial class ProjectsPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    /// <summary>
    /// Full unfiltered project list. Projects is only a view rebuilt from it, so changing a filter
    /// never refetches.
    /// </summary>
    private readonly List<PortalProject> _all = [];

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ProjectCountLabel))]
    private int _totalCount;
    [ObservableProperty] private bool _showOpenProjectsOnly = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelectedProject)),
     NotifyPropertyChangedFor(nameof(SelectedProjectTargetDisplay)),
     NotifyCanExecuteChangedFor(nameof(EditProjectCommand))]
    private PortalProject? _selectedProject;
    [ObservableProperty] private bool _isLoadingTasks;
    /// <summary>
    /// Full task list for the open project, kept apart from Tasks so the open-only toggle can
    /// re-show completed tasks without a new request.
    /// </summary>
    private readonly List<PortalTask> _allTasks = [];
    [ObservableProperty, NotifyPropertyChangedFor(nameof(EmptyTasksMessage))]
    private bool _showOpenTasksOnly = true;

    public ProjectsPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
    }

    public override string NavKey => "projects";
    public override string Title => "Projects";

    /// <summary>"12 projects" or "8 of 12 projects" while filtering.</summary>
    public string ProjectCountLabel =>
        Projects.Count == TotalCount ? $"{TotalCount} projects" : $"{Projects.Count} of {TotalCount} projects";

    private static bool IsClosedProject(PortalProject p)
    {
        // The status is trimmed and lower-cased before matching, so " Completed " counts as
        // closed. A null status gives null, matches nothing, and the project stays open.
        var s = p.Status?.Trim().ToLowerInvariant();
        return s is "complete" or "completed" or "cancelled" or "canceled";
    }

    // Expose target date as display text.
    public string SelectedProjectTargetDisplay =>
        SelectedProject is { TargetDate.Year: > 1900 } p ? p.TargetDate.ToString("MMM d, yyyy") : "—";

    /// <summary>
    /// Host injects a dialog to add-or-edit a project.
    /// </summary>
    public Func<EditProjectDialogViewModel, Task<bool>>? ShowProjectDialogAsync { get; set; }

    public ObservableCollection<PortalProject> Projects { get; } = [];
    // Expose tasks collection directly as a populated property for binding.
    public ObservableCollection<PortalTask> Tasks { get; } = [];

    /// <summary>Empty-state text, switching between "no tasks yet" and a friendlier nudge to
    /// toggle the task filter off when everything's hidden behind it.</summary>
    public string EmptyTasksMessage =>
        ShowOpenTasksOnly && _allTasks.Count > 0
            ? "No open tasks. Turn off \"Open only\" to see completed ones."
            : "No tasks for this project yet.";

    /// <summary>
    /// A task is hidden by the open-only filter if either flag is set.
    /// </summary>
    private static bool IsClosed(PortalTask t) => t.IsComplete || t.IsCancelled;

    /// <summary>Rebuilds the visible Tasks list from the full cached task list applying
    /// the open-only filter. Used on load and whenever the filter flips.</summary>
    private void ApplyTaskFilter()
    {
        // The list is cleared and refilled rather than diffed, so bound views see a reset followed
        // by one add per kept task.
        Tasks.Clear();
        foreach (PortalTask t in _allTasks)
        {
            if (ShowOpenTasksOnly && IsClosed(t)) continue;
            Tasks.Add(t);
        }

        // EmptyTasksMessage reads _allTasks, which raises no change events, so it has to be
        // notified by hand here.
        OnPropertyChanged(nameof(EmptyTasksMessage));
    }

    // List/detail switch: the right pane shows project detail only when one is selected;
    // otherwise the full-width project list shows.
    public bool HasSelectedProject => SelectedProject is not null;

    /// <summary>
    /// Each keystroke or toggle reruns the filter over the cached _all list.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnShowOpenProjectsOnlyChanged(bool value) => ApplyFilter();

    partial void OnShowOpenTasksOnlyChanged(bool value) => ApplyTaskFilter();

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        // Without a signed-in user nothing loads and the existing lists stay as they are.
        if (user is null) return;

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // The cache key joins both user and account ids, so different accounts never share a
            // cached list. The callback replaces the master list, updates the total and reapplies
            // the filters.
            await _hybrid.LoadListAsync(
                    $"projects:{user.IntUserID}:{user.PlatformAccountId}",
                    token => _portal.GetActiveProjectsAsync(user.IntUserID, user.PlatformAccountId, token),
                    (data, _) =>
                    {
                        _all.Clear();
                        _all.AddRange(data);
                        TotalCount = _all.Count;
                        ApplyFilter();
                        // Refresh the open project's detail with a fresh object from the new list.
                        if (SelectedProject is { } open)
                        {
                            // The project is matched by IntGroupId. If it is no longer in the
                            // list, the old object is kept so the detail pane stays open.
                            SelectedProject = _all.FirstOrDefault(p => p.IntGroupId == open.IntGroupId)
                                              ?? open;
                        }

                        // The spinner clears as soon as data is applied, before the outer await
                        // completes. The finally block repeats this for the failure path.
                        IsLoading = false;
                    }, ct)
                .ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates to the caller. Any other failure becomes a message on the
            // page.
            ErrorMessage = "Couldn't load projects.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void ApplyFilter()
    {
        // Trimming means a query of only spaces applies no text filter.
        var q = SearchText?.Trim();
        IEnumerable<PortalProject> src = _all;
        if (ShowOpenProjectsOnly)
            src = src.Where(p => !IsClosedProject(p));
        if (!string.IsNullOrEmpty(q))
        {
            src = src.Where(p =>
                p.StrGroupName?.Contains(q, StringComparison.OrdinalIgnoreCase) == true
                || p.StrCompany?.Contains(q, StringComparison.OrdinalIgnoreCase) == true
                || p.StrGroupShortDescription?.Contains(q, StringComparison.OrdinalIgnoreCase) == true);
        }

        // The result is sorted by name and capped at 400 rows. For example, with 12 projects, 3 of
        // them completed and no search text, the open-only filter leaves 9 rows and the label
        // reads "9 of 12 projects". Past the cap, the label counts only the capped rows.
        src = src.OrderBy(p => p.StrGroupName);
        Projects.Clear();
        foreach (var p in src.Take(400))
        {
            Projects.Add(p);
        }

        // ProjectCountLabel depends on Projects.Count, which is not an observable property, so it
        // is notified manually.
        OnPropertyChanged(nameof(ProjectCountLabel));
    }

    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct)
    {
        // In detail mode a refresh reloads only the open project's tasks, not the project list.
        if (SelectedProject is { } open)
        {
            // Already in detail — refresh its tasks, not the list.
            await LoadTasksAsync(open.IntGroupId, ct).ConfigureAwait(true);
            return;
        }

        await OnNavigatedToAsync(ct).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task OpenProjectAsync(PortalProject? project, CancellationToken ct)
    {
        if (project is null) return;
        SelectedProject = project;
        // Both task lists are cleared before the fetch so the previous project's tasks never show
        // while the new ones load.
        _allTasks.Clear();
        Tasks.Clear();
        await LoadTasksAsync(project.IntGroupId, ct).ConfigureAwait(true);
    }

    /// <summary>Exits project detail back to the full-width list — no reload needed since
    /// the cached project list is already current.</summary>
    [RelayCommand]
    private void BackToList()
    {
        // Clearing the selection raises HasSelectedProject and disables the edit command, which
        // switches the view back to the list.
        SelectedProject = null;
        _allTasks.Clear();
        Tasks.Clear();
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task NewProjectAsync(CancellationToken ct)
    {
        if (ShowProjectDialogAsync is null || _auth.User is null) return;
        // Saving needs the network, so the dialog is not opened at all while offline.
        if (!NetworkStatus.IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
            return;
        }

        var dialogVm = new EditProjectDialogViewModel(_portal, _auth, project: null);
        if (!await ShowProjectDialogAsync(dialogVm).ConfigureAwait(true)) return;

        // The created name is read from the dialog after it closes, trimmed for the status text.
        StatusMessage = $"Created project {dialogVm.Name.Trim()}.";
        await OnNavigatedToAsync(ct).ConfigureAwait(true);
    }

    private bool CanEditProject() => SelectedProject is not null;

    [RelayCommand(CanExecute = nameof(CanEditProject))]
    private async Task EditProjectAsync(CancellationToken ct)
    {
        if (SelectedProject is not { } project || ShowProjectDialogAsync is null) return;
        if (!NetworkStatus.IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
            return;
        }

        var dialogVm = new EditProjectDialogViewModel(_portal, _auth, project: project);
        var confirmed = await ShowProjectDialogAsync(dialogVm).ConfigureAwait(true);
        // A reload happens when the dialog was confirmed or reports a change even though it was
        // dismissed. Only a dismissal with no change skips it.
        if (!confirmed && !dialogVm.Changed) return; // dismissed with no edit

        // Refresh so the new values show everywhere.
        StatusMessage = "Project updated.";
        await OnNavigatedToAsync(ct).ConfigureAwait(true);
    }

    /// <summary>Host subscribes to open the task editor dialog.</summary>
    public event EventHandler<PortalTask>? EditRequested;

    [RelayCommand]
    private void EditTask(PortalTask? task)
    {
        if (task is null) return;
        EditRequested?.Invoke(this, task);
    }

    /// <summary>Applied when a task save returns the updated row.</summary>
    public void ApplyTaskUpdate(PortalTask updated)
    {
        // Tasks are matched by TaskId. An update for a task not in the current list, for example
        // after leaving the project, is ignored.
        var idx = _allTasks.FindIndex(t => t.TaskId == updated.TaskId);
        if (idx < 0) return;
        _allTasks[idx] = updated;
        ApplyTaskFilter();
    }

    private async Task LoadTasksAsync(int groupId, CancellationToken ct)
    {
        IsLoadingTasks = true;
        ErrorMessage = null;
        try
        {
            var items = await _portal.GetGroupTasksAsync(groupId, ct).ConfigureAwait(true);
            // A late answer for a project that is no longer open is dropped.
            if (SelectedProject?.IntGroupId != groupId) return;
            _allTasks.Clear();
            _allTasks.AddRange(items);
            ApplyTaskFilter();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load tasks for this project.";
        }
        finally
        {
            // Always runs, so the task spinner cannot stay on after a failure or cancellation.
            IsLoadingTasks = false;
        }
    }
}
