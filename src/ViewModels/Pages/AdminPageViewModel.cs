/*
 * Backs the Account page. OnNavigatedToAsync loads the account's users into _allUsers, filters
 * them into Users through ApplySearch, and then fills the editable fields from the account
 * settings. Invites, user edits and removals call the portal API and report through ModelError and
 * AccountActionMessage. Each row is given SaveUserAsync as its save callback, so role and support
 * edits come back here. _settings holds the last loaded or saved settings, and UpdateAccountAsync
 * sends nothing until it is set.
 */
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// The Account page: the account's users (search, invite, role and support edits, two-step
/// removal) and the account's details. Changes are offered to admins only (<see cref="CanManage"/>).
/// </summary>
public sealed partial class AdminPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    /// <summary>
    /// Every loaded row, unfiltered. Users is the filtered view of it, so a removal has to update
    /// both lists.
    /// </summary>
    private readonly List<AccountUserRowViewModel> _allUsers = [];
    /// <summary>
    /// Null until a settings load returns a value; it supplies the AccountId for saves.
    /// </summary>
    private PortalAccountSettings? _settings;

    /// <summary>
    /// IsNotBusy is raised together with this through the attribute.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotBusy))] private bool _isBusy;
    [ObservableProperty] private bool _isUnauthorized;
    [ObservableProperty] private string? _loadError;
    [ObservableProperty] private string? _modelError;
    [ObservableProperty] private string? _accountActionMessage;
    [ObservableProperty] private string? _accountLastSyncText;
    [ObservableProperty] private string _searchText = string.Empty;

    // ---- Invite ----
    [ObservableProperty] private bool _isInviteExpanded;
    /// <summary>
    /// Keeps InviteUserAsync from sending a second invite while one is in flight.
    /// </summary>
    [ObservableProperty] private bool _isInviting;
    [ObservableProperty] private string _inviteFirstName = string.Empty;
    [ObservableProperty] private string _inviteLastName = string.Empty;
    [ObservableProperty] private string _inviteEmail = string.Empty;

    // ---- Account details ----
    [ObservableProperty] private string? _accountName;
    [ObservableProperty] private string? _accountIndustry;
    [ObservableProperty] private string? _accountPrimaryContact;
    [ObservableProperty] private string? _accountPhone;
    [ObservableProperty] private string? _accountEmail;
    [ObservableProperty] private string? _accountAddressLine1;
    [ObservableProperty] private string? _accountAddressLine2;
    [ObservableProperty] private string? _accountCity;
    [ObservableProperty] private string? _accountState;
    [ObservableProperty] private string? _accountZipCode;
    [ObservableProperty] private string? _accountCountry;
    [ObservableProperty] private string? _accountSaveMessage;
    [ObservableProperty] private string? _accountSaveError;

    public AdminPageViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    public override string NavKey => "account";
    public override string Title => "Account";

    public bool IsNotBusy => !IsBusy;

    /// <summary>Admins invite, edit and remove users and save the account's details.</summary>
    public bool CanManage => string.Equals(_auth.User?.Role, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>The account's details are editable on the Business plan only.</summary>
    public bool IsBusiness => string.Equals(_auth.User?.PlanType, "Business", StringComparison.OrdinalIgnoreCase);

    /// <summary>The users matching <see cref="SearchText"/>.</summary>
    public ObservableCollection<AccountUserRowViewModel> Users { get; } = [];

    /// <summary>
    /// A load that starts while another is running returns at once instead of queuing. A 401 or 403
    /// response sets IsUnauthorized with a fixed message. Any other failure except cancellation
    /// sets ModelError and is reported. Cancellation passes on to the caller.
    /// </summary>
    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        // The IsBusy check also means a reload requested during a running load, such as the one
        // after an invite, is skipped.
        if (user is null || IsBusy) return;
        IsBusy = true;
        IsUnauthorized = false;
        LoadError = null;
        ModelError = null;
        AccountActionMessage = null;
        try
        {
            var users = await _portal.GetAccountUsersAsync(user.PlatformAccountId, ct).ConfigureAwait(true);
            _allUsers.Clear();
            // Each row is flagged when its UserId equals the signed-in user's IntUserID, and it
            // gets SaveUserAsync as the callback for its edits.
            _allUsers.AddRange(users.Select(u => new AccountUserRowViewModel(u, u.UserId == user.IntUserID, SaveUserAsync)));
            // Applies the search text already typed to the new rows.
            ApplySearch();
            // A null result leaves the fields and _settings as they were.
            if (await _portal.GetAccountSettingsAsync(user.PlatformAccountId, ct).ConfigureAwait(true) is { } settings)
                ShowSettings(settings);
            // Uses local time, e.g. "Last synced 3:05 PM".
            AccountLastSyncText = $"Last synced {DateTime.Now:h:mm tt}";
        }
        catch (HttpRequestException ex) when (ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            IsUnauthorized = true;
            LoadError = "You don't have access to this account's users.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ModelError = "Couldn't load the account: " + ex.Message;
            ErrorReporter.Capture("Account.Load", ex);
        }
        finally { IsBusy = false; }
    }

    partial void OnSearchTextChanged(string value) => ApplySearch();

    /// <summary>
    /// Rebuilds Users from _allUsers on every call. An empty or all-space query keeps every row.
    /// Otherwise a row stays when its name, email or role label contains the trimmed query,
    /// ignoring case, so "adm" keeps a row labelled "Admin".
    /// </summary>
    private void ApplySearch()
    {
        var query = SearchText.Trim();
        Users.Clear();
        foreach (var row in _allUsers.Where(r => query.Length == 0
                     || r.FullName.Contains(query, StringComparison.OrdinalIgnoreCase)
                     || r.Email.Contains(query, StringComparison.OrdinalIgnoreCase)
                     || r.SelectedRole.Label.Contains(query, StringComparison.OrdinalIgnoreCase)))
        {
            Users.Add(row);
        }
    }

    // ---- Invite ----

    [RelayCommand]
    private void OpenInviteUser()
    {
        IsInviteExpanded = true;
        AccountActionMessage = null;
    }

    [RelayCommand]
    private void CancelInviteUser()
    {
        IsInviteExpanded = false;
        // Also collapses the form; InviteUserAsync calls this after a successful send to clear the
        // fields.
        InviteFirstName = InviteLastName = InviteEmail = string.Empty;
    }

    [RelayCommand]
    private async Task InviteUserAsync()
    {
        var user = _auth.User;
        // Returns without sending when no user is signed in or an invite is already running.
        if (user is null || IsInviting) return;
        IsInviting = true;
        ModelError = null;
        AccountActionMessage = null;
        try
        {
            var email = InviteEmail.Trim();
            var error = await _portal.InviteAccountUserAsync(new PortalAccountInvite
            {
                AccountId = user.PlatformAccountId,
                FirstName = InviteFirstName.Trim(),
                LastName = InviteLastName.Trim(),
                Email = email,
            }).ConfigureAwait(true);
            // A non-null string from the portal is the message to show, and null means the invite
            // went out.
            if (error is not null)
            {
                ModelError = error;
                return;
            }

            CancelInviteUser();
            // The reload lists the new user.
            await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
            // Set after the reload, because OnNavigatedToAsync clears AccountActionMessage when it
            // runs.
            AccountActionMessage = $"Invitation sent to {email}.";
        }
        catch (Exception ex)
        {
            ModelError = "Couldn't send the invite: " + ex.Message;
            ErrorReporter.Capture("Account.Invite", ex);
        }
        finally { IsInviting = false; }
    }

    // ---- Role and support edits ----

    /// <summary>A row's role or support changed: saves it, or puts the row back when that fails.</summary>
    private async Task SaveUserAsync(AccountUserRowViewModel row)
    {
        // The saved values, put back on the model before the row is reverted from it.
        var (role, support) = (row.Model.Role, row.Model.Support);
        // Copies the row's edited role and support onto its model, so the update sends the new
        // values.
        row.ApplyToModel();
        row.IsBusy = true;
        ModelError = null;
        AccountActionMessage = null;
        string? error;
        try
        {
            // A null result means the portal accepted the change.
            error = await _portal.UpdateAccountUserAsync(row.Model).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            error = "Couldn't save the change: " + ex.Message;
            ErrorReporter.Capture("Account.UpdateUser", ex);
        }
        finally { row.IsBusy = false; }

        // On success the row keeps its edits and its model already holds them, so nothing is
        // reverted.
        if (error is null)
        {
            AccountActionMessage = $"Saved the changes to {row.FullName}.";
            return;
        }
        // For example, a role change from "user" to "admin" that the portal rejects leaves both
        // the model and the row showing "user" again.
        row.Model.Role = role;
        row.Model.Support = support;
        row.RevertFromModel();
        ModelError = error;
    }

    // ---- Two-step removal ----

    [RelayCommand]
    private void RequestRemove(AccountUserRowViewModel row)
    {
        // Never yourself.
        if (row.CanRemove) row.ConfirmingRemove = true;
    }

    [RelayCommand]
    private void CancelRemove(AccountUserRowViewModel row) => row.ConfirmingRemove = false;

    [RelayCommand]
    private async Task ConfirmRemoveAsync(AccountUserRowViewModel row)
    {
        // Marks only this row busy, so other rows stay editable during the call.
        row.IsBusy = true;
        ModelError = null;
        AccountActionMessage = null;
        string? error;
        try
        {
            error = await _portal.RemoveAccountUserAsync(row.Model.AccountUserId).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            error = "Couldn't remove the user: " + ex.Message;
            ErrorReporter.Capture("Account.RemoveUser", ex);
        }
        finally
        {
            row.IsBusy = false;
            // The confirmation closes whether the removal worked or failed; on failure the row
            // stays in both lists.
            row.ConfirmingRemove = false;
        }

        if (error is not null)
        {
            ModelError = error;
            return;
        }
        // The row leaves both lists; removing it only from Users would let the next ApplySearch
        // bring it back from _allUsers.
        _allUsers.Remove(row);
        Users.Remove(row);
        AccountActionMessage = $"Removed {row.FullName} from the account.";
    }

    // ---- Account details ----

    private void ShowSettings(PortalAccountSettings settings)
    {
        // Kept so that UpdateAccountAsync can reuse its AccountId.
        _settings = settings;
        AccountName = settings.Name;
        AccountIndustry = settings.Industry;
        AccountPrimaryContact = settings.PrimaryContact;
        AccountPhone = settings.Phone;
        AccountEmail = settings.Email;
        AccountAddressLine1 = settings.AddressLine1;
        AccountAddressLine2 = settings.AddressLine2;
        AccountCity = settings.City;
        AccountState = settings.State;
        AccountZipCode = settings.ZipCode;
        AccountCountry = settings.Country;
    }

    [RelayCommand]
    private async Task UpdateAccountAsync()
    {
        // Nothing is sent until settings have loaded at least once.
        if (_settings is null) return;
        AccountSaveMessage = null;
        AccountSaveError = null;
        // Each field is trimmed, and a null field stays null instead of becoming empty.
        var body = new PortalAccountSettings
        {
            AccountId = _settings.AccountId,
            Name = AccountName?.Trim(),
            Industry = AccountIndustry?.Trim(),
            PrimaryContact = AccountPrimaryContact?.Trim(),
            Phone = AccountPhone?.Trim(),
            Email = AccountEmail?.Trim(),
            AddressLine1 = AccountAddressLine1?.Trim(),
            AddressLine2 = AccountAddressLine2?.Trim(),
            City = AccountCity?.Trim(),
            State = AccountState?.Trim(),
            ZipCode = AccountZipCode?.Trim(),
            Country = AccountCountry?.Trim(),
        };
        try
        {
            var error = await _portal.UpdateAccountSettingsAsync(body).ConfigureAwait(true);
            if (error is not null)
            {
                AccountSaveError = error;
                return;
            }
            // The sent body becomes the new _settings; the form fields keep whatever was typed and
            // are not replaced with the trimmed values.
            _settings = body;
            AccountSaveMessage = "Account details saved.";
        }
        catch (Exception ex)
        {
            // A thrown error is shown next to the account details, not in ModelError, and is
            // reported.
            AccountSaveError = "Couldn't save the account details: " + ex.Message;
            ErrorReporter.Capture("Account.UpdateSettings", ex);
        }
    }
}
