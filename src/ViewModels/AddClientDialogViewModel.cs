/*
 * Collects a new client's name, email and mobile number for one company and sends them to the
 * Portal. On success it raises Saved with a client built from the trimmed values and the returned
 * id. Reset must run before each showing because it sets the company id the request carries;
 * otherwise the previous company, or 0, is sent. IsBusy is on while the request runs. ErrorMessage
 * holds the validation text, the refusal text or the exception's message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Add &amp; invite a client under one company. Saved carries the new client for the dialog result;
/// Cancelled closes without one.
/// </summary>
public sealed partial class AddClientDialogViewModel : ViewModelBase
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private int _companyId;

    public AddClientDialogViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    [ObservableProperty] private string _firstName = string.Empty;
    [ObservableProperty] private string _lastName = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _mobilePhone = string.Empty;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _errorMessage;

    public event EventHandler<PortalClient>? Saved;
    public event EventHandler? Cancelled;

    /// <summary>Clears the form for a new client of <paramref name="companyId"/>.</summary>
    public void Reset(int companyId)
    {
        _companyId = companyId;
        FirstName = LastName = Email = MobilePhone = string.Empty;
        IsBusy = false;
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task SaveAsync(CancellationToken ct)
    {
        // Email is the only field checked, since the invite goes there; names may be left empty.
        if (string.IsNullOrWhiteSpace(Email))
        {
            ErrorMessage = "An email address is required to send the invite.";
            return;
        }

        // The error is cleared only once validation passes, so a new attempt starts without the
        // old message.
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var request = new AddClientRequest
            {
                FirstName = FirstName.Trim(),
                LastName = LastName.Trim(),
                Email = Email.Trim(),
                // Left null when blank.
                MobilePhone = string.IsNullOrWhiteSpace(MobilePhone) ? null : MobilePhone.Trim(),
                CompanyId = _companyId,
                AccountId = _auth.PlatformAccountId ?? 0,
            };
            int? id = await _portal.AddClientAsync(request, ct).ConfigureAwait(true);
            // A null id means the Portal refused the client; the dialog stays open with a message
            // instead of raising Saved.
            if (id is null)
            {
                ErrorMessage = "Couldn't add the client. Check the email address and try again.";
                return;
            }

            // The client in Saved is built locally from the request and is not reloaded, so it is
            // marked active and has no mobile number set.
            Saved?.Invoke(this, new PortalClient
            {
                ClientId = id.Value,
                FirstName = request.FirstName,
                LastName = request.LastName,
                Email = request.Email,
                IsActive = true,
            });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded so it passes through to the command; any other failure
            // shows its own message.
            ErrorMessage = ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return for a refused client, so the form
            // never stays locked.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);
}
