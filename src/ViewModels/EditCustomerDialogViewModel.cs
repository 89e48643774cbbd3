/*
 * Loads one customer into editable fields and saves changes to the Portal without closing the
 * dialog. Each save sends a fresh copy: identifiers, LastUpdated and Extras come from Target, the
 * rest from the trimmed fields. Target is replaced by that copy only when the Portal reports no
 * error. Close therefore hands back the last saved state, or the original object if nothing was
 * saved. Load must come first; until then Save does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Edit a customer's name, email, phone, fax, address and active flag. A save keeps the dialog open
/// with a success message; Close hands <see cref="Target"/> (the saved customer) back.
/// </summary>
public sealed partial class EditCustomerDialogViewModel : ViewModelBase
{
    private readonly IPortalApi _portal;

    public EditCustomerDialogViewModel(IPortalApi portal)
    {
        _portal = portal;
    }

    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _phone = string.Empty;
    [ObservableProperty] private string _fax = string.Empty;
    [ObservableProperty] private string _street = string.Empty;
    [ObservableProperty] private string _city = string.Empty;
    [ObservableProperty] private string _state = string.Empty;
    [ObservableProperty] private string _zip = string.Empty;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _successMessage;

    /// <summary>The customer being edited; replaced by the saved copy after each save.</summary>
    public PortalCustomer? Target { get; private set; }

    public event EventHandler? CloseRequested;

    /// <summary>
    /// Null fields become empty strings, so the trimming in SaveAsync never meets null. The busy
    /// flag and both messages are reset for a fresh dialog.
    /// </summary>
    public void Load(PortalCustomer customer)
    {
        Target = customer;
        Name = customer.Name ?? string.Empty;
        Email = customer.Email ?? string.Empty;
        Phone = customer.Phone ?? string.Empty;
        Fax = customer.Fax ?? string.Empty;
        Street = customer.Address ?? string.Empty;
        City = customer.City ?? string.Empty;
        State = customer.State ?? string.Empty;
        Zip = customer.Zip ?? string.Empty;
        IsActive = customer.IsActive;
        IsBusy = false;
        ErrorMessage = null;
        SuccessMessage = null;
    }

    [RelayCommand]
    private async Task SaveAsync(CancellationToken ct)
    {
        // With nothing loaded there is nothing to save, and no message is shown.
        if (Target is not { } target) return;
        if (string.IsNullOrWhiteSpace(Name))
        {
            ErrorMessage = "A company name is required.";
            return;
        }

        // Both messages are cleared, so a second save doesn't show the previous save's success
        // next to a new error.
        IsBusy = true;
        ErrorMessage = null;
        SuccessMessage = null;
        try
        {
            // A copy, so the list's row keeps its values if the save is refused.
            var updated = new PortalCustomer
            {
                CompanyId = target.CompanyId,
                AccountId = target.AccountId,
                PlatformAccountId = target.PlatformAccountId,
                LastUpdated = target.LastUpdated,
                Extras = target.Extras,
                Name = Name.Trim(),
                Email = Email.Trim(),
                Phone = Phone.Trim(),
                Fax = Fax.Trim(),
                Address = Street.Trim(),
                City = City.Trim(),
                State = State.Trim(),
                Zip = Zip.Trim(),
                IsActive = IsActive,
            };
            // The Portal reports success as null and a refusal as error text, which is appended to
            // the message shown.
            string? error = await _portal.UpdateCustomerAsync(updated, ct).ConfigureAwait(true);
            if (error is not null)
            {
                ErrorMessage = $"Couldn't save the customer. {error}";
                return;
            }

            // The copy becomes Target only after success, so a refused save leaves Target as it
            // was and Close returns the unchanged customer.
            Target = updated;
            SuccessMessage = "Customer saved.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation shows the exception's message and leaves Target
            // unchanged.
            ErrorMessage = ex.Message;
        }
        finally
        {
            // Runs on every path, including the refused-save return, so the fields unlock again.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);
}
