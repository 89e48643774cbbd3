using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// The account's customers (companies): list with search and "show inactive"; the selected one
/// shows its open tasks and its clients workspace. Add and edit go through dialogs the view opens.
/// </summary>
public sealed partial class CustomersPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    private readonly List<PortalCustomer> _all = new();

    /// <summary>Set while the list is refilled, when the ListBox briefly clears its selection.</summary>
    private bool _applyingFilter;

    /// <summary>The company whose tasks and clients are shown; 0 for none.</summary>
    private int _loadedCompanyId;

    public CustomersPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
        Workspace = new ClientsPageViewModel(portal);
    }

    public override string NavKey => "customers";
    public override string Title => "Customers";

    public ObservableCollection<PortalCustomer> Customers { get; } = new();
    public ObservableCollection<PortalTask> TopTasks { get; } = new();

    /// <summary>The selected customer's clients.</summary>
    public ClientsPageViewModel Workspace { get; }

    public event EventHandler? AddRequested;
    public event EventHandler<PortalCustomer>? EditRequested;

    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private bool _showInactive;
    [ObservableProperty] private int _customerCount;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private int _openTaskCount;
    [ObservableProperty] private bool _isTopTasksLoading;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection)), NotifyCanExecuteChangedFor(nameof(EditRequestedCommand))]
    private PortalCustomer? _selectedCustomer;

    public bool HasSelection => SelectedCustomer is not null;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null)
            return;

        IsLoading = true;
        try
        {
            await _hybrid.LoadListAsync(
                $"customers:{user.IntUserID}:{(int)user.PlatformAccountId}",
                token => _portal.ListCustomersAsync(user.IntUserID, (int)user.PlatformAccountId, token),
                (rows, _) =>
                {
                    _all.Clear();
                    _all.AddRange(rows);
                    ApplyFilter();
                },
                ct).ConfigureAwait(true);

            // Refresh the selected customer's tasks and clients too.
            if (SelectedCustomer is not null)
                await LoadSelectionAsync(SelectedCustomer).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            StatusMessage = "Couldn't load customers.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void ApplyFilter()
    {
        var q = SearchText?.Trim();
        var rows = _all.Where(c => ShowInactive || c.IsActive);
        if (!string.IsNullOrEmpty(q))
        {
            rows = rows.Where(c =>
                c.DisplayName.Contains(q, StringComparison.OrdinalIgnoreCase)
                || (c.Email?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)
                || (c.City?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // Keep the selection on the same company, now as the refilled row (null if it is filtered out).
        var selectedId = SelectedCustomer?.CompanyId;
        _applyingFilter = true;
        try
        {
            Customers.Clear();
            foreach (var c in rows.OrderBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase))
                Customers.Add(c);
            CustomerCount = Customers.Count;
            SelectedCustomer = Customers.FirstOrDefault(c => c.CompanyId == selectedId);
        }
        finally
        {
            _applyingFilter = false;
        }
        if ((SelectedCustomer?.CompanyId ?? 0) != _loadedCompanyId)
            _ = LoadSelectionAsync(SelectedCustomer);
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();
    partial void OnShowInactiveChanged(bool value) => ApplyFilter();

    partial void OnSelectedCustomerChanged(PortalCustomer? value)
    {
        if (!_applyingFilter)
            _ = LoadSelectionAsync(value);
    }

    /// <summary>Loads the customer's open tasks and its clients workspace (cleared for none).</summary>
    private async Task LoadSelectionAsync(PortalCustomer? customer)
    {
        var companyId = customer?.CompanyId ?? 0;
        _loadedCompanyId = companyId;
        StatusMessage = null;
        TopTasks.Clear();
        OpenTaskCount = 0;

        Workspace.CurrentCompanyId = companyId;
        var clients = Workspace.OnNavigatedToAsync(CancellationToken.None);

        var user = _auth.User;
        if (companyId > 0 && user is not null)
        {
            IsTopTasksLoading = true;
            try
            {
                var tasks = await _portal.GetCompanyTasksAsync(companyId, user.IntUserID).ConfigureAwait(true);
                // A later selection wins over this one.
                if (_loadedCompanyId == companyId)
                {
                    TopTasks.Clear();
                    foreach (var t in tasks.Where(t => !t.IsComplete && !t.IsCancelled).OrderByDescending(t => t.PriorityRank))
                        TopTasks.Add(t);
                    OpenTaskCount = TopTasks.Count;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                StatusMessage = "Couldn't load the customer's tasks.";
            }
            finally
            {
                IsTopTasksLoading = false;
            }
        }
        await clients.ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct) => await OnNavigatedToAsync(ct).ConfigureAwait(true);

    // "On" keeps the generated names (AddRequestedCommand, EditRequestedCommand) clear of the events.
    [RelayCommand]
    private void OnAddRequested() => AddRequested?.Invoke(this, EventArgs.Empty);

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void OnEditRequested()
    {
        if (SelectedCustomer is not null)
            EditRequested?.Invoke(this, SelectedCustomer);
    }

    /// <summary>Called by the view with the customer the add dialog created: reloads and selects it.</summary>
    public async Task OnCustomerAdded(PortalCustomer customer)
    {
        await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
        SelectedCustomer = Customers.FirstOrDefault(c => c.CompanyId == customer.CompanyId) ?? SelectedCustomer;
        StatusMessage = $"Added {customer.DisplayName}.";
    }

    /// <summary>Called by the view when the edit dialog closes: reloads the list.</summary>
    public async Task OnCustomerEdited() => await OnNavigatedToAsync(CancellationToken.None).ConfigureAwait(true);
}
