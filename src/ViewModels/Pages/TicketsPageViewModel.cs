using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// The Tickets page: open or completed tickets of the account, looked up on the portal with the
/// filters; every filter change runs the lookup again.
/// </summary>
public sealed partial class TicketsPageViewModel : PageViewModel
{
    private static readonly string[] OpenStatuses =
    [
        "backlog", "new", "inprogress", "pendingreview", "testing",
        "waitingcustomer", "waitingteammember", "inreview", "onhold",
    ];

    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly AppSettings _settings;
    private CancellationTokenSource? _lookupCts;
    private bool _holdLookup;

    public TicketsPageViewModel(IPortalApi portal, AuthState auth, AppSettings settings)
    {
        _portal = portal;
        _auth = auth;
        _settings = settings;
        foreach (var status in OpenStatuses)
            StatusOptions.Add(Watch(new SelectableOption(status, PortalTask.StatusLabel(status))));
    }

    public override string NavKey => "tickets";
    public override string Title => "Tickets";

    public ObservableCollection<SelectableOption> StatusOptions { get; } = new();

    /// <summary>Every tag seen on a listed ticket.</summary>
    public ObservableCollection<SelectableOption> TagOptions { get; } = new();

    /// <summary>"All customers", then the user's companies.</summary>
    public ObservableCollection<CompanyFilterOption> CompanyOptions { get; } = new();

    public ObservableCollection<PortalTask> FilteredTasks { get; } = new();

    /// <summary>The host opens the task editor for the ticket.</summary>
    public event EventHandler<PortalTask>? EditRequested;

    /// <summary>The host opens the new-task window as a ticket.</summary>
    public event EventHandler? NewRequested;

    [ObservableProperty] private bool _isOpenFilter = true;
    [ObservableProperty] private bool _isCompletedFilter;
    [ObservableProperty] private CompanyFilterOption? _selectedCompanyOption;
    [ObservableProperty] private string _assigneeFilterText = string.Empty;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private bool _matchAllTags;
    [ObservableProperty] private DateTimeOffset? _filterCreatedFrom;
    [ObservableProperty] private DateTimeOffset? _filterCreatedTo;
    [ObservableProperty] private DateTimeOffset? _filterCompletedFrom;
    [ObservableProperty] private DateTimeOffset? _filterCompletedTo;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty))] private int _filteredCount;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty))] private bool _isLoading;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _statusMessage;

    /// <summary>The empty state: a finished lookup that listed nothing.</summary>
    public bool IsEmpty => !IsLoading && FilteredCount == 0;

    public bool IsTagsPopupEnabled => TagOptions.Count > 0;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;

        if (CompanyOptions.Count == 0)
        {
            try
            {
                var companies = await _portal.GetUserCompaniesAsync(user.IntUserID, user.PlatformAccountId, ct).ConfigureAwait(true);
                _holdLookup = true;
                CompanyOptions.Add(new CompanyFilterOption(0, "All customers"));
                foreach (var company in companies.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                    CompanyOptions.Add(new CompanyFilterOption(company.CompanyId, company.Name));
                SelectedCompanyOption = CompanyOptions[0];
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The customer filter stays empty; the lookup below still runs.
            }
            finally
            {
                _holdLookup = false;
            }
        }

        await LookupAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Runs the lookup for the current mode and filters. A newer lookup cancels an older one, and
    /// only the newest sets the rows, the loading flag and the message.
    /// </summary>
    public async Task LookupAsync()
    {
        var user = _auth.User;
        if (user is null) return;

        _lookupCts?.Cancel();
        var cts = _lookupCts = new CancellationTokenSource();
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var request = BuildRequest(user);
            var rows = IsCompletedFilter
                ? await _portal.LookupCompletedTicketsAsync(request, cts.Token).ConfigureAwait(true)
                : await _portal.LookupTicketsAsync(request, cts.Token).ConfigureAwait(true);
            if (cts.IsCancellationRequested) return;

            FilteredTasks.Clear();
            foreach (var ticket in rows)
                FilteredTasks.Add(ticket);
            foreach (var tag in rows.SelectMany(t => t.Tags ?? []).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase))
            {
                if (!TagOptions.Any(o => string.Equals(o.Value, tag, StringComparison.OrdinalIgnoreCase)))
                    TagOptions.Add(Watch(new SelectableOption(tag, tag)));
            }
            OnPropertyChanged(nameof(IsTagsPopupEnabled));
            FilteredCount = FilteredTasks.Count;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // A newer lookup took over.
        }
        catch (Exception ex)
        {
            ErrorMessage = "Couldn't load tickets.";
            ErrorReporter.Capture("Tickets.Lookup", ex);
        }
        finally
        {
            if (!cts.IsCancellationRequested) IsLoading = false;
        }
    }

    /// <summary>
    /// The lookup body: the checked statuses and the created range for open tickets, the completed
    /// range for completed ones; customer, team member, keyword and tags for both.
    /// </summary>
    private TicketRequest BuildRequest(LoginToken user) => new()
    {
        AccountId = user.PlatformAccountId,
        UserId = user.IntUserID,
        Statuses = IsOpenFilter ? StatusOptions.Where(o => o.IsSelected).Select(o => o.Value).ToList() : [],
        CompanyId = SelectedCompanyOption?.CompanyId ?? 0,
        TeamMember = AssigneeFilterText?.Trim() ?? string.Empty,
        Keyword = SearchText?.Trim() ?? string.Empty,
        Tags = TagOptions.Where(o => o.IsSelected).Select(o => o.Value).ToList(),
        MatchAllTags = MatchAllTags,
        CreatedFrom = IsOpenFilter ? FilterCreatedFrom : null,
        CreatedTo = IsOpenFilter ? FilterCreatedTo : null,
        CompletedFrom = IsCompletedFilter ? FilterCompletedFrom : null,
        CompletedTo = IsCompletedFilter ? FilterCompletedTo : null,
    };

    private SelectableOption Watch(SelectableOption option)
    {
        option.PropertyChanged += (_, _) => Requery();
        return option;
    }

    private void Requery()
    {
        if (!_holdLookup) _ = LookupAsync();
    }

    partial void OnSelectedCompanyOptionChanged(CompanyFilterOption? value) => Requery();
    partial void OnAssigneeFilterTextChanged(string value) => Requery();
    partial void OnSearchTextChanged(string value) => Requery();
    partial void OnMatchAllTagsChanged(bool value) => Requery();
    partial void OnFilterCreatedFromChanged(DateTimeOffset? value) => Requery();
    partial void OnFilterCreatedToChanged(DateTimeOffset? value) => Requery();
    partial void OnFilterCompletedFromChanged(DateTimeOffset? value) => Requery();
    partial void OnFilterCompletedToChanged(DateTimeOffset? value) => Requery();

    [RelayCommand]
    private Task ToggleOpen() => SwitchAsync(completed: false);

    [RelayCommand]
    private Task ToggleCompleted() => SwitchAsync(completed: true);

    private async Task SwitchAsync(bool completed)
    {
        // A click on the lit toggle unchecks the button itself; turning both off first lights it again.
        IsOpenFilter = IsCompletedFilter = false;
        IsOpenFilter = !completed;
        IsCompletedFilter = completed;
        await LookupAsync().ConfigureAwait(true);
    }

    /// <summary>Clears every filter (the open/completed choice stays) and looks up once.</summary>
    [RelayCommand]
    private async Task ResetFilters()
    {
        _holdLookup = true;
        try
        {
            foreach (var option in StatusOptions.Concat(TagOptions))
                option.IsSelected = false;
            SelectedCompanyOption = CompanyOptions.FirstOrDefault();
            AssigneeFilterText = string.Empty;
            SearchText = string.Empty;
            MatchAllTags = false;
            FilterCreatedFrom = FilterCreatedTo = FilterCompletedFrom = FilterCompletedTo = null;
            StatusMessage = null;
        }
        finally
        {
            _holdLookup = false;
        }
        await LookupAsync().ConfigureAwait(true);
    }

    [RelayCommand]
    private void NewTicket() => NewRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand]
    private void OpenTicket(PortalTask? task)
    {
        if (task is not null) EditRequested?.Invoke(this, task);
    }

    /// <summary>Opens the ticket's page on the portal in the system browser.</summary>
    [RelayCommand]
    private void OpenInBrowser(PortalTask? task)
    {
        if (task is null) return;
        var url = $"{_settings.PortalBaseUrl.TrimEnd('/')}/ticketview.aspx?task_id={task.TaskId}";
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ErrorMessage = "Couldn't open the browser.";
            ErrorReporter.Capture("Tickets.OpenInBrowser", ex);
        }
    }

    /// <summary>A new ticket: looks up again, so it lists where the filters let it.</summary>
    public async Task ApplyCreatedAsync(PortalTask created)
    {
        StatusMessage = $"Ticket {created.TicketNumber} created.";
        await LookupAsync().ConfigureAwait(true);
    }

    /// <summary>A saved ticket replaces its row.</summary>
    public void ApplyUpdate(PortalTask updated)
    {
        var row = FilteredTasks.FirstOrDefault(t => t.TaskId == updated.TaskId);
        if (row is not null) FilteredTasks[FilteredTasks.IndexOf(row)] = updated;
    }

    /// <summary>A deleted ticket leaves the list.</summary>
    public void ApplyDelete(long taskId)
    {
        var row = FilteredTasks.FirstOrDefault(t => t.TaskId == taskId);
        if (row is null) return;
        FilteredTasks.Remove(row);
        FilteredCount = FilteredTasks.Count;
    }
}
