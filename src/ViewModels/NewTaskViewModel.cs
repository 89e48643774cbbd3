using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels;

// The "new task" / "new ticket" window. A task takes estimated time, a project
// (never a milestone), service, an assignee list with checkboxes, description,
// dates and priority. A ticket is the same title/estimated time/service form plus
// a company and optional requestor.
//
// After a successful Create it raises <see cref="Created"/> with the new task;
// Cancel raises <see cref="Cancelled"/>. Creating needs the portal, so it is
// refused while offline.
public sealed partial class NewTaskViewModel : ViewModelBase
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;

    [ObservableProperty]
    private bool _isTicket;

    [ObservableProperty]
    private string _windowTitle = "New task";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private string _taskTitle = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _estimatedTime = "8h";

    [ObservableProperty]
    private string _selectedStatus = "new";

    [ObservableProperty]
    private string _selectedPriority = "low";

    [ObservableProperty]
    private DateTimeOffset _start;

    [ObservableProperty]
    private DateTimeOffset _end;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private PortalProject? _selectedProject;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private PortalCustomer? _selectedCustomer;

    [ObservableProperty]
    private PortalClient? _selectedRequestor;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private PortalService? _selectedService;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOffline))]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    private bool _isOnline;

    /// <summary>
    /// Clock the default dates read, kept on the model rather than read as the
    /// raw system time so it can be pinned under test.
    /// </summary>
    public TimeProvider Clock { get; set; } = TimeProvider.System;

    public ObservableCollection<PortalProject> Projects { get; } = new();
    public ObservableCollection<PortalCustomer> Customers { get; } = new();
    public ObservableCollection<PortalClient> Requestors { get; } = new();
    public ObservableCollection<PortalService> Services { get; } = new();

    /// <summary>
    /// Every user of the account, each entry a checkbox. Empty until the form
    /// data loads; an empty selection is a legitimate answer.
    /// </summary>
    public ObservableCollection<SelectableStaff> Staff { get; } = new();

    /// <summary>
    /// Only used for tasks. A ticket's status is forced to "new" on create.
    /// </summary>
    public IReadOnlyList<string> StatusOptions { get; } = new[] { "new", "backlog" };

    public IReadOnlyList<string> PriorityOptions { get; } = new[]
    {
        "low", "moderate", "important",
        "urgent", "critical",
    };

    public NewTaskViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
        // Written to the field, so no change notification fires during construction.
        // InitializeAsync refreshes it.
        _isOnline = NetworkStatus.IsOnline;
    }

    public bool IsOffline => !IsOnline;

    public event EventHandler<PortalTask>? Created;

    /// <summary>
    /// Prepares the model for the window it's about to show. For a task this
    /// also loads the projects the user may log to; a ticket loads the user's
    /// companies instead.
    ///
    /// Empty states are distinct outcomes, each with its own message: no
    /// services for the account, and — for a task — no logging project, which
    /// points the user at the portal.
    /// </summary>
    public async Task InitializeAsync(
        bool isTicket,
        CancellationToken ct = default)
    {
        IsTicket = isTicket;
        WindowTitle = isTicket ? "New ticket" : "New task";
        // A ticket starts right now; a task starts the day after today. Both
        // from the VM's injectable clock.
        var now = Clock.GetLocalNow();
        // At 09:30 a ticket runs from 09:30 today to 09:30 tomorrow. A task starts and ends at
        // 09:30 tomorrow.
        Start = isTicket ? now : now.AddDays(1);
        End = now.AddDays(1);
        IsOnline = NetworkStatus.IsOnline;

        var user = _auth.User;
        // With no signed-in user, the mode and dates are still set, but nothing loads and
        // IsLoading never turns on.
        if (user is null) return;

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // All loads start before the first await, so they run at the same time and are awaited
            // one after another. Lists a form type doesn't use get a null task and are skipped.
            var serviceTask = _portal.GetActiveServicesAsync(user.PlatformAccountId, ct);
            var usersTask = _portal.GetAccountUsersAsync(user.PlatformAccountId, ct);
            var projectsTask = isTicket ? null : _portal.GetActiveProjectsAsync(user.IntUserID, user.PlatformAccountId, ct);
            // The customer picker for a ticket is the user's companies.
            var customersTask = isTicket ? _portal.GetUserCompaniesAsync(user.IntUserID, user.PlatformAccountId, ct) : null;

            // Clearing first makes a second Initialize replace the lists instead of adding to
            // them.
            Services.Clear();
            // ConfigureAwait(true) resumes on the UI context, so the bound collections are only
            // changed from the thread that owns them. The same applies to every await in this
            // class.
            foreach (var service in (await serviceTask.ConfigureAwait(true))
                         .Where(s => s.Loggable)
                         .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase))
                Services.Add(service);
            // Null when nothing is loggable, which keeps Create disabled.
            SelectedService = Services.FirstOrDefault();

            // Staff is optional, so the directory has no distinct empty state.
            Staff.Clear();
            foreach (var person in (await usersTask.ConfigureAwait(true))
                         .OrderBy(u => u.LastName)
                         .ThenBy(u => u.FirstName))
                Staff.Add(new SelectableStaff(person));

            if (projectsTask is not null)
            {
                Projects.Clear();
                // Closed projects can't be logged to.
                foreach (var project in (await projectsTask.ConfigureAwait(true))
                             .Where(p => !string.Equals(p.Status, "complete", StringComparison.OrdinalIgnoreCase))
                             .OrderBy(p => p.StrCompany)
                             .ThenBy(p => p.StrGroupName))
                    Projects.Add(project);
                SelectedProject = Projects.FirstOrDefault();
            }

            if (customersTask is not null)
            {
                Customers.Clear();
                foreach (var customer in (await customersTask.ConfigureAwait(true))
                             .Where(c => c.IsActive)
                             .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                    Customers.Add(customer);
                SelectedCustomer = Customers.FirstOrDefault();
            }

            // Only one message shows, and a missing service wins over a missing project.
            if (Services.Count == 0)
                ErrorMessage = "No activity types are available for this account.";
            else if (!isTicket && Projects.Count == 0)
                ErrorMessage = "No project available. Add a project in the portal to create tasks.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load the form. Check your connection and try again.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// IsTask is computed from IsTicket, so it has to be raised by hand or bindings to it go stale.
    /// </summary>
    partial void OnIsTicketChanged(bool value) => OnPropertyChanged(nameof(IsTask));

    /// <summary>
    /// Fire-and-forget is acceptable here because LoadRequestorsAsync catches its own fetch errors.
    /// </summary>
    partial void OnSelectedCustomerChanged(PortalCustomer? value) => _ = LoadRequestorsAsync(value);

    // A ticket's requestor list is per-company, fetched on selection. Cleared
    // on every change so a stale selection can't outlive its company.
    private async Task LoadRequestorsAsync(PortalCustomer? customer)
    {
        Requestors.Clear();
        SelectedRequestor = null;
        // A company id of zero or less counts as no company, and the list stays empty.
        if (customer is null || customer.CompanyId <= 0) return;

        try
        {
            var clients = await _portal.GetClientsByCompanyAsync(customer.CompanyId).ConfigureAwait(true);
            // Only the VM knows the customer a late response belongs to.
            if (!ReferenceEquals(customer, SelectedCustomer)) return;
            foreach (var client in clients
                         .Where(c => c.IsActive)
                         .OrderBy(c => c.LastName)
                         .ThenBy(c => c.FirstName))
                Requestors.Add(client);
        }
        catch
        {
            // Requestors are optional — a failed fetch leaves the list empty.
        }
    }

    // The submit button's enabled state: online, not busy, title present,
    // service chosen, and a project for a task or a company for a ticket.
    private bool CanCreate()
        => IsOnline
           && !IsBusy
           && !string.IsNullOrWhiteSpace(TaskTitle)
           && SelectedService is not null
           && (IsTicket ? SelectedCustomer is not null : SelectedProject is not null);

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task CreateAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;
        // Re-read at click time because the flag from load may be stale. Setting it also
        // re-evaluates CanCreate.
        IsOnline = NetworkStatus.IsOnline;
        if (!IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to make changes — this needs the portal.";
            return;
        }

        // Busy disables CreateCommand, so a second click can't submit twice. The finally clears it
        // on success, rejection or exception.
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var request = new NewTaskRequest
            {
                // Tickets are always created as new.
                Status = IsTicket ? "new" : SelectedStatus,
                AccountId = user.PlatformAccountId,
                ServiceId = SelectedService!.ServiceId,
                EstimatedTime = string.IsNullOrWhiteSpace(EstimatedTime) ? "8h" : EstimatedTime.Trim(),
                // A task always runs under a project — never a milestone. A
                // ticket carries none.
                GroupId = IsTicket ? 0 : SelectedProject!.IntGroupId,
                // 0 = no milestone.
                MilestoneId = 0,
                Task = TaskTitle.Trim(),
                // Never set on create.
                ReviewRequired = false,
                Description = Description ?? string.Empty,
                Priority = SelectedPriority,
                CreatorId = user.IntUserID,
                Start = Start,
                End = End,
                StaffAssignees = Staff
                    .Where(s => s.IsSelected)
                    .Select(s => new NewTaskAssignee { UserId = s.User.UserId, Attention = false })
                    .ToList(),
            };

            // Ticket options, when this is a ticket: company + optional requestor
            // + task type.
            if (IsTicket)
            {
                request.CompanyId = SelectedCustomer!.CompanyId;
                // 0 is sent when no requestor is picked.
                request.ClientId = SelectedRequestor?.ClientId ?? 0;
                request.TaskType = "ticket";
            }

            var created = await _portal.AddTaskAsync(request, ct).ConfigureAwait(true);
            // A null result and a non-positive id are both treated as a rejection. Created is not
            // raised, so the window stays open with the message.
            if (created is null || created.TaskId <= 0)
            {
                // No task id back — the server rejected the create.
                ErrorMessage = IsTicket
                    ? "Couldn't create the ticket — the server rejected the request."
                    : "Couldn't create the task — the server rejected the request.";
                return;
            }

            Created?.Invoke(this, created);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = IsTicket
                ? "Couldn't create the ticket. Check your connection and try again."
                : "Couldn't create the task. Check your connection and try again.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    // The host window wires this to close with no result.
    public event EventHandler? Cancelled;

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    public bool IsTask => !IsTicket;
}
