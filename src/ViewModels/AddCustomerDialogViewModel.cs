/*
 * Collects a company's name, contact details and address and adds it as a customer under the
 * signed-in platform account. The same PortalCustomer object is sent, then given the returned id
 * and raised through Saved, so the dialog result matches what was stored. Call Reset before reuse
 * to clear the fields and the flags. IsSaving covers the request, and ErrorMessage holds the
 * validation, refusal or exception text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Add a customer (company) under the signed-in account. Saved carries the new customer for the
/// dialog result; Cancelled closes without one.
/// </summary>
public sealed partial class AddCustomerDialogViewModel : ViewModelBase
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;

    public AddCustomerDialogViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    [ObservableProperty] private string _companyName = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _phone = string.Empty;
    [ObservableProperty] private string _street = string.Empty;
    [ObservableProperty] private string _city = string.Empty;
    [ObservableProperty] private string _state = string.Empty;
    [ObservableProperty] private string _zip = string.Empty;
    [ObservableProperty] private bool _isSaving;
    [ObservableProperty] private string? _errorMessage;

    public event EventHandler<PortalCustomer>? Saved;
    public event EventHandler? Cancelled;

    /// <summary>Clears the form.</summary>
    public void Reset()
    {
        // The chained assignment sets all seven fields to empty; each property still raises its
        // own change notification.
        CompanyName = Email = Phone = Street = City = State = Zip = string.Empty;
        IsSaving = false;
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task SaveAsync(CancellationToken ct)
    {
        // Only the company name is required; empty contact and address fields are sent as empty
        // strings.
        if (string.IsNullOrWhiteSpace(CompanyName))
        {
            ErrorMessage = "A company name is required.";
            return;
        }

        IsSaving = true;
        ErrorMessage = null;
        try
        {
            // When the platform account is unknown, PlatformAccountId is sent as 0.
            var customer = new PortalCustomer
            {
                Name = CompanyName.Trim(),
                Email = Email.Trim(),
                Phone = Phone.Trim(),
                Address = Street.Trim(),
                City = City.Trim(),
                State = State.Trim(),
                Zip = Zip.Trim(),
                AccountId = 1,
                PlatformAccountId = _auth.PlatformAccountId ?? 0,
                IsActive = true,
            };
            int? id = await _portal.AddCustomerAsync(customer, ct).ConfigureAwait(true);
            // A null id means the Portal didn't create the customer, so Saved is not raised and
            // the form keeps its values.
            if (id is null)
            {
                ErrorMessage = "Couldn't add the customer.";
                return;
            }

            // The returned id is written into the object that was sent, so Saved carries a
            // complete customer without another fetch.
            customer.CompanyId = id.Value;
            Saved?.Invoke(this, customer);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation shows the exception's own message.
            ErrorMessage = ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return for a refused customer, so the form
            // never stays locked.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);
}
