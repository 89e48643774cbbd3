/*
 * A view model for the create/edit project dialog, backed by the portal API. LoadAsync has to run
 * first: in create mode it fills Customers, and in edit mode it keeps the raw detail JsonObject in
 * _detail, copies its fields into the bound properties and loads the member lists. SaveAsync
 * either posts a new AddProjectRequest or sends back a deep clone of _detail with the edited
 * fields patched in. The add and remove member commands call the portal and then rebuild both
 * lists through LoadMembersAsync. IsWorking keeps the save and member writes from overlapping, and
 * Changed records any write that persisted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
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

/// <summary>
/// Create / edit dialog for a project.
/// <list type="bullet">
///   <item>Add: creates the project for the selected customer.</item>
///   <item>Edit: loads the detail, then sends the full project object back — the original
///   detail object is cloned and only the edited fields patched.</item>
///   <item>Staff: lists, adds and removes the project's members.</item>
/// </list>
/// Budget / billable / approved hours are admin-only and hidden for others.
/// Save/Cancel are raised as CloseRequested for the hosting window.
/// </summary>
public sealed partial class EditProjectDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Order matters: the first entry, with the empty value, is the fallback LoadAsync picks when
    /// the loaded status matches no option.
    /// </summary>
    public IReadOnlyList<ProjectStatusOption> StatusOptions { get; } = new[]
    {
        new ProjectStatusOption(string.Empty, "Undetermined"),
        new ProjectStatusOption("new", "New"),
        new ProjectStatusOption("inprogress", "In Progress"),
        new ProjectStatusOption("complete", "Complete"),
    };

    /// <summary>
    /// Filled only in create mode, and only with active companies.
    /// </summary>
    public ObservableCollection<PortalCustomer> Customers { get; } = [];
    /// <summary>
    /// Current project members, sorted by first name and rebuilt after each member change.
    /// </summary>
    public ObservableCollection<PortalProjectStaff> Staff { get; } = [];
    /// <summary>
    /// Account users who are not already in Staff, so the picker never offers an existing member.
    /// </summary>
    public ObservableCollection<PortalAccountUser> AvailableMembers { get; } = [];

    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    /// <summary>
    /// Zero in create mode, where no call that takes a group id is made.
    /// </summary>
    private readonly int _groupId;
    /// <summary>
    /// Raw detail from the portal. It stays null until an edit-mode load succeeds, and SaveAsync
    /// refuses to update without it.
    /// </summary>
    private JsonObject? _detail;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _name = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private PortalCustomer? _selectedCustomer;

    [ObservableProperty] private ProjectStatusOption? _selectedStatus;
    [ObservableProperty] private DateTime? _targetDate;
    [ObservableProperty] private decimal? _budget;
    [ObservableProperty] private bool _billable;
    [ObservableProperty] private decimal? _approvedHours;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddMemberCommand))]
    private PortalAccountUser? _selectedMember;

    /// <summary>
    /// True while a portal write runs. It disables Save and AddMember through their CanExecute
    /// checks, and RemoveMember checks it directly.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBusy)),
     NotifyCanExecuteChangedFor(nameof(SaveCommand)), NotifyCanExecuteChangedFor(nameof(AddMemberCommand))]
    private bool _isWorking;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBusy))]
    private bool _isLoading;

    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _statusMessage;

    public EditProjectDialogViewModel(IPortalApi portal, AuthState auth, PortalProject? project)
    {
        _portal = portal;
        _auth = auth;
        _groupId = project?.IntGroupId ?? 0;
        // A null project means create mode. The mode is fixed for the dialog's lifetime.
        IsCreate = project is null;
        Name = project?.StrGroupName ?? string.Empty;

        var role = auth.User?.Role;
        // The comparison ignores case. A missing user or role means not admin. The value is read
        // once here and is not refreshed if the role changes later.
        IsAdmin = string.Equals(role, "admin", StringComparison.OrdinalIgnoreCase);
    }

    public bool IsCreate { get; }
    public bool IsEdit => !IsCreate;
    public bool IsAdmin { get; }

    /// <summary>Budget / billable / hours are admin-only.</summary>
    public bool ShowAdminFields => IsAdmin;

    public string WindowTitle => IsCreate ? "Create Project" : "Edit Project";
    public string SaveText => IsCreate ? "Create project" : "Save changes";

    /// <summary>
    /// Combines both flags so the view needs a single busy binding.
    /// </summary>
    public bool IsBusy => IsWorking || IsLoading;

    /// <summary>Create needs a customer company.</summary>
    public bool HasNoCustomers => IsCreate && !IsLoading && Customers.Count == 0;

    /// <summary>Whether any create/update/staff change actually persisted — lets the host refresh.</summary>
    public bool Changed { get; private set; }

    /// <summary>True when Save succeeded; false for Cancel / dismiss.</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>
    /// Cancellation is not caught and reaches the caller, but the finally block still clears
    /// IsLoading. HasNoCustomers is raised by hand because changes to Customers don't notify it.
    /// </summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        var user = _auth.User;
        if (user is null)
        {
            ErrorMessage = "Not signed in.";
            return;
        }

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            if (IsCreate)
            {
                // The list is cleared only after the fetch returns, so a failed request leaves the
                // earlier list in place.
                IReadOnlyList<PortalCustomer> companies = await _portal
                    .GetMyCompanies2Async(user.IntUserID, user.PlatformAccountId, ct).ConfigureAwait(true);

                Customers.Clear();
                foreach (PortalCustomer c in companies.Where(c => c.IsActive)
                                                      .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                    Customers.Add(c);
                // Picks the first company alphabetically, or null when there are none. A null
                // customer keeps Save disabled through CanSave.
                SelectedCustomer = Customers.FirstOrDefault();
                OnPropertyChanged(nameof(HasNoCustomers));
                return;
            }

            JsonObject? detail = await _portal.GetProjectDetailAsync(_groupId, ct).ConfigureAwait(true);
            _detail = detail;
            if (detail is null)
            {
                ErrorMessage = "Couldn't load this project. Editing needs a connection to the portal.";
                return;
            }

            // Keeps the name passed in with the project if the detail has no string name.
            Name = GetString(detail, "strGroupName") ?? Name;

            var status = GetString(detail, "status") ?? string.Empty;
            // A missing or unknown status falls back to Undetermined.
            SelectedStatus = StatusOptions.FirstOrDefault(s =>
                string.Equals(s.Value, status, StringComparison.OrdinalIgnoreCase)) ?? StatusOptions[0];

            DateTime? target = GetDate(detail, "target_date");
            // The time part is dropped, and a date in year 1900 or earlier becomes null, so the
            // picker shows no date.
            TargetDate = target is { Year: > 1900 } t ? t.Date : null;

            Budget = GetDecimal(detail, "budget");
            Billable = GetBool(detail, "billable");

            // approved_minutes → hours.
            var minutes = GetDecimal(detail, "approved_minutes");
            // For example, 90 minutes gives 1.5 hours and 100 minutes gives 1.67. A zero or
            // missing value leaves the field empty.
            ApprovedHours = minutes is > 0 ? Math.Round(minutes.Value / 60m, 2) : null;

            // Members are loaded only once the detail has loaded; an early return above skips
            // this.
            await LoadMembersAsync(ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load project details.";
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(HasNoCustomers));
        }
    }

    /// <summary>Staff + the account's user list for the member picker (edit mode only).</summary>
    private async Task LoadMembersAsync(CancellationToken ct)
    {
        var user = _auth.User;
        // The member lists only exist for a project that already exists.
        if (user is null || IsCreate) return;

        Task<IReadOnlyList<PortalProjectStaff>> staffTask = _portal.GetProjectStaffAsync(_groupId, ct);
        Task<IReadOnlyList<PortalAccountUser>> usersTask = _portal.GetAccountUsersAsync(user.PlatformAccountId, ct);
        // Both requests run at the same time. If either one fails, the exception goes to the
        // caller's catch before anything is cleared.
        await Task.WhenAll(staffTask, usersTask).ConfigureAwait(true);

        Staff.Clear();
        foreach (PortalProjectStaff s in staffTask.Result.OrderBy(s => s.FirstName, StringComparer.OrdinalIgnoreCase))
            Staff.Add(s);

        // User ids already on the project, used to filter the picker.
        var assigned = Staff.Select(s => s.UserId).ToHashSet();
        AvailableMembers.Clear();
        foreach (PortalAccountUser u in usersTask.Result
                     .Where(u => !assigned.Contains(u.UserId))
                     .OrderBy(u => u.FirstName, StringComparer.OrdinalIgnoreCase))
            AvailableMembers.Add(u);
        // The old selection may no longer be in the rebuilt list. Clearing it also disables
        // AddMember.
        SelectedMember = null;
    }

    /// <summary>
    /// The name must be non-blank, and create mode also needs a customer.
    /// </summary>
    private bool CanSave() => !IsWorking && !string.IsNullOrWhiteSpace(Name) && (IsEdit || SelectedCustomer is not null);

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) { ErrorMessage = "Not signed in."; return; }
        // Checked before any network call, so nothing is attempted while offline.
        if (!NetworkStatus.IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
            return;
        }

        IsWorking = true;
        ErrorMessage = null;
        try
        {
            if (IsCreate)
            {
                // Budget/billable are sent only for admins; IntUserId and UserId both carry the id.
                PortalProject? created = await _portal.AddProjectAsync(new AddProjectRequest
                {
                    StrGroupName = Name.Trim(),
                    IntGroupTypeId = 5,
                    IntUserId = user.IntUserID,
                    UserId = user.IntUserID,
                    AccountId = 1,
                    IntCompanyId = SelectedCustomer!.CompanyId,
                    PlatformAccountId = user.PlatformAccountId,
                    Budget = IsAdmin ? Budget ?? 0m : 0m,
                    Billable = IsAdmin && Billable,
                }, ct).ConfigureAwait(true);

                // A null result means the portal did not create the project, and the dialog stays
                // open.
                if (created is null)
                {
                    ErrorMessage = "Couldn't create the project.";
                    return;
                }

                Changed = true;
                // The true argument tells the host this was a successful save.
                CloseRequested?.Invoke(this, true);
                return;
            }

            if (_detail is not { } source)
            {
                ErrorMessage = "Project details aren't loaded; can't save.";
                return;
            }

            // The whole project detail is sent back with the editable fields patched.
            var body = (JsonObject)source.DeepClone();
            body["strGroupName"] = Name.Trim();
            // Undetermined is sent as an empty string.
            body["status"] = SelectedStatus?.Value ?? string.Empty;
            // A cleared date is sent as null, so the portal drops the target_date the loaded
            // detail held.
            body["target_date"] = TargetDate is { } target
                ? target.Date.ToString("yyyy-MM-dd'T'00:00:00", CultureInfo.InvariantCulture)
                : null;

            // For non-admins these keys keep whatever values were cloned from the loaded detail.
            if (IsAdmin)
            {
                body["budget"] = Budget ?? 0m;
                body["billable"] = Billable;
                // Converts hours back to whole minutes: 1.5 becomes 90, and 1.67 becomes 100.2,
                // which rounds to 100. A cleared or zero value sends 0.
                body["approved_minutes"] = ApprovedHours is > 0 ? (int)Math.Round(ApprovedHours.Value * 60m) : 0;
            }

            // A non-null return is the portal's error text, which is shown next to the message.
            string? error = await _portal.UpdateProjectAsync(body, ct).ConfigureAwait(true);
            if (error is not null)
            {
                ErrorMessage = $"Couldn't save the project. {error}";
                return;
            }

            // Keeps _detail matching what the server now holds, so a later save starts from the
            // sent body.
            _detail = body;
            Changed = true;
            CloseRequested?.Invoke(this, true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other failure shows the exception's own message and leaves the dialog open.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// Members can only be added in edit mode, when a user is selected and no write is running.
    /// </summary>
    private bool CanAddMember() => !IsWorking && SelectedMember is not null && IsEdit;

    [RelayCommand(CanExecute = nameof(CanAddMember))]
    private async Task AddMemberAsync(CancellationToken ct)
    {
        var member = SelectedMember;
        if (member is null) return;
        if (!NetworkStatus.IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
            return;
        }

        IsWorking = true;
        ErrorMessage = null;
        try
        {
            // A false result is a refusal from the portal and is reported without throwing.
            bool ok = await _portal.AddProjectMemberAsync(_groupId, member.UserId, ct).ConfigureAwait(true);
            if (!ok)
            {
                ErrorMessage = $"Couldn't add {member.FullName}.";
                return;
            }
            Changed = true;
            StatusMessage = $"Added {member.FullName}.";
            // Reloads from the server so both lists show the new state. If the reload throws,
            // Changed is already true and the catch shows the error.
            await LoadMembersAsync(ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsWorking = false;
        }
    }

    [RelayCommand]
    private async Task RemoveMemberAsync(PortalProjectStaff? member, CancellationToken ct)
    {
        // This command has no CanExecute, so it guards against overlapping writes itself. A null
        // parameter is ignored.
        if (member is null || IsWorking) return;
        if (!NetworkStatus.IsOnline)
        {
            ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
            return;
        }

        IsWorking = true;
        ErrorMessage = null;
        try
        {
            bool ok = await _portal.RemoveProjectMemberAsync(_groupId, member.UserId, ct).ConfigureAwait(true);
            if (!ok)
            {
                ErrorMessage = $"Couldn't remove {member.FullName}.";
                return;
            }
            Changed = true;
            StatusMessage = $"Removed {member.FullName}.";
            await LoadMembersAsync(ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsWorking = false;
        }
    }

    /// <summary>
    /// Passes Changed rather than false, so the host still refreshes after member edits even when
    /// the dialog is cancelled.
    /// </summary>
    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, Changed);

    // ── JsonObject readers ──

    private static string? GetString(JsonObject o, string key) =>
        o.TryGetPropertyValue(key, out JsonNode? v) && v is JsonValue jv &&
        jv.TryGetValue(out string? s) ? s : null;

    /// <summary>
    /// A missing key or a non-boolean value, including a JSON string such as "true", reads as
    /// false.
    /// </summary>
    private static bool GetBool(JsonObject o, string key) =>
        o.TryGetPropertyValue(key, out JsonNode? v) && v is JsonValue jv &&
        jv.TryGetValue(out bool b) && b;

    /// <summary>
    /// Accepts JSON numbers or numeric strings parsed with invariant culture and NumberStyles.Any,
    /// so "1,250.50" reads as 1250.50. Anything else gives null.
    /// </summary>
    private static decimal? GetDecimal(JsonObject o, string key)
    {
        if (!o.TryGetPropertyValue(key, out JsonNode? v) || v is not JsonValue jv) return null;
        if (jv.TryGetValue(out decimal d)) return d;
        if (jv.TryGetValue(out string? s) &&
            decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
        return null;
    }

    /// <summary>
    /// A missing or non-string value gives a null string, which TryParse rejects, so the result is
    /// null.
    /// </summary>
    private static DateTime? GetDate(JsonObject o, string key) =>
        DateTime.TryParse(GetString(o, key), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : null;
}
