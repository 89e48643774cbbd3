/*
 * Lists the clients of the company in CurrentCompanyId, which must be set before a load; at 0 or
 * below the list is simply emptied. OnNavigatedToAsync fetches the clients and their ticket
 * visibility, marks each client's AllTickets and stores them in _all. ApplyFilter then builds the
 * bound Clients list from _all using the inactive toggle and the search text. Every write command
 * goes through RunAsync, which runs one portal call, reloads everything and then sets Info or
 * LoadError.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// The clients (portal users) of one customer company: list, search, add &amp; invite, activate /
/// deactivate, resend the invite, remove from the account (history kept) and the all-tickets
/// visibility. Shown inside the Customers page for the selected company.
/// </summary>
public sealed partial class ClientsPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    /// <summary>
    /// Every client of the company from the last load; Clients is the filtered and sorted copy of
    /// it.
    /// </summary>
    private readonly List<PortalClient> _all = new();

    public ClientsPageViewModel(IPortalApi portal)
    {
        _portal = portal;
    }

    public override string NavKey => "clients";
    public override string Title => "Clients";

    public ObservableCollection<PortalClient> Clients { get; } = new();

    /// <summary>The company whose clients are shown; 0 for none.</summary>
    public int CurrentCompanyId { get; set; }

    /// <summary>Raised for the view to show the add-client dialog.</summary>
    public event EventHandler? AddRequested;

    /// <summary>Two-button confirm (title, message, accept), set by the view. Null = skip confirmation (tests).</summary>
    public Func<string, string, string, Task<bool>>? ConfirmAsync { get; set; }

    [ObservableProperty] private string _searchQuery = string.Empty;
    [ObservableProperty] private bool _showInactive;
    [ObservableProperty] private int _clientCount;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _loadError;
    [ObservableProperty] private string? _info;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        // Cleared before the company check, so switching to no company empties the list.
        _all.Clear();
        LoadError = null;
        Info = null;
        if (CurrentCompanyId <= 0)
        {
            ApplyFilter();
            return;
        }

        IsLoading = true;
        try
        {
            // Captured so the check after both awaits can detect that another company was
            // selected.
            var companyId = CurrentCompanyId;
            var clients = await _portal.GetClientsByCompanyAsync(companyId, ct).ConfigureAwait(true);
            var visibility = await _portal.GetClientTicketVisibilityAsync(companyId, ct).ConfigureAwait(true);
            // Another company may have been selected while this one loaded.
            if (companyId != CurrentCompanyId) return;
            // A client sees all tickets only when a visibility entry with its id says "all" in any
            // letter case. A client with no entry, or with another value, gets false.
            foreach (var client in clients)
            {
                client.AllTickets = visibility.Any(v => v.ClientId == client.ClientId
                    && string.Equals(v.Visibility, "all", StringComparison.OrdinalIgnoreCase));
            }
            _all.Clear();
            _all.AddRange(clients);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // _all was already cleared, so after a failure ApplyFilter shows an empty list with
            // this message.
            LoadError = "Couldn't load clients.";
        }
        finally
        {
            IsLoading = false;
        }
        // Skipped when the company changed mid-load, since that return leaves before here; the
        // newer load fills the list.
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        var q = SearchQuery?.Trim();
        // Inactive clients are hidden unless ShowInactive is set. A search matches name or email,
        // ignoring case, and a client with no email can match by name only.
        var rows = _all.Where(c => ShowInactive || c.IsActive);
        if (!string.IsNullOrEmpty(q))
        {
            rows = rows.Where(c =>
                c.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                || (c.Email?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        Clients.Clear();
        // Sorted by name, ignoring case, so "adams" comes before "Baker".
        foreach (var c in rows.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
            Clients.Add(c);
        ClientCount = Clients.Count;
    }

    partial void OnSearchQueryChanged(string value) => ApplyFilter();
    partial void OnShowInactiveChanged(bool value) => ApplyFilter();

    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct) => await OnNavigatedToAsync(ct).ConfigureAwait(true);

    [RelayCommand]
    private void RequestAdd() => AddRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Called by the view with the client the add dialog created.</summary>
    public async Task OnClientAdded(PortalClient client)
    {
        // Info is set after the reload, because the reload clears it.
        await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
        Info = $"Invited {client.Name} ({client.Email}).";
    }

    [RelayCommand]
    private async Task RequestToggleActiveAsync(PortalClient client)
    {
        var activate = !client.IsActive;
        var verb = activate ? "Activate" : "Deactivate";
        var message = activate
            ? $"Activate {client.Name}? They can sign in to the customer portal again."
            : $"Deactivate {client.Name}? They can no longer sign in to the customer portal.";
        // With no ConfirmAsync set, the change runs without asking; a declined dialog sends
        // nothing.
        if (ConfirmAsync is not null && !await ConfirmAsync($"{verb} client", message, verb))
            return;

        await RunAsync(() => _portal.SetClientActiveAsync(client.ClientId, activate),
            $"{client.Name} {(activate ? "activated" : "deactivated")}.",
            $"Couldn't {verb.ToLowerInvariant()} {client.Name}.").ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task ResendInviteAsync(PortalClient client)
    {
        await RunAsync(() => _portal.ResendClientInviteAsync(client.Email),
            $"Invite re-sent to {client.Email}.",
            $"Couldn't resend the invite to {client.Email}.").ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task RequestRemoveAsync(PortalClient client)
    {
        if (ConfirmAsync is not null && !await ConfirmAsync("Remove client",
                $"Remove {client.Name} from this customer? Their history is kept.", "Remove"))
            return;

        // Unassigns the client from this company only; the message tells the user their history is
        // kept.
        await RunAsync(() => _portal.UnassignClientAsync(client.ClientId, CurrentCompanyId),
            $"{client.Name} removed.",
            $"Couldn't remove {client.Name}.").ConfigureAwait(true);
    }

    /// <summary>The CheckBox binds OneWay, so the new state is the opposite of the client's current one.</summary>
    [RelayCommand]
    private async Task SetAllTicketsAsync(PortalClient client)
    {
        var all = !client.AllTickets;
        // For example, a client now showing all tickets is sent "own", and one showing only their
        // own tickets is sent "all".
        await RunAsync(() => _portal.SetClientTicketVisibilityAsync(client.ClientId, CurrentCompanyId, all ? "all" : "own"),
            all ? $"{client.Name} now sees every ticket." : $"{client.Name} now sees only their own tickets.",
            $"Couldn't change ticket visibility for {client.Name}.").ConfigureAwait(true);
    }

    /// <summary>Runs one write, reloads the list from the portal and shows the write's outcome.</summary>
    private async Task RunAsync(Func<Task<bool>> write, string done, string failed)
    {
        bool ok;
        try
        {
            // A false result and a thrown error both count as failure; the exception itself is not
            // shown or reported here.
            ok = await write().ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ok = false;
        }
        // The reload runs after failures too, so the list matches the portal. It clears Info and
        // LoadError, which is why the outcome is set after it.
        await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
        if (ok) Info = done;
        else LoadError = failed;
    }
}
