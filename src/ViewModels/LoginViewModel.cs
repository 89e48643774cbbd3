/*
 * Runs a two-step sign-in. SignInAsync checks the email and password and calls the auth service.
 * When the result asks for a second factor, it stores the user id and destination and switches the
 * form to the code step. Otherwise it raises SignedIn or shows the error. VerifyTwoFactorAsync
 * then sends the stored user id with the entered code, so it only works after SignInAsync has
 * reached the code step. IsBusy is cleared in finally, so it resets even when a call throws.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Auth;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Sign-in form: email and password first, then the one-time code when the Portal asks for it.
/// SignedIn is raised once the session is open.
/// </summary>
public sealed partial class LoginViewModel : ViewModelBase
{
    private readonly IAuthService _auth;
    /// <summary>
    /// Set only when the login result requires a second factor, and read by VerifyTwoFactorAsync;
    /// it is 0 until then.
    /// </summary>
    private int _pendingUserId;

    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _twoFactorCode = string.Empty;
    [ObservableProperty] private string? _twoFactorDestination;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isBusy;

    /// <summary>
    /// IsCredentialsStep is computed from this field, so the attribute also raises its change
    /// notice; without it the credentials panel would stay shown.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCredentialsStep))]
    private bool _isTwoFactorStep;

    public LoginViewModel(IAuthService auth) => _auth = auth;

    public event EventHandler? SignedIn;

    public bool IsCredentialsStep => !IsTwoFactorStep;

    public string AppVersion { get; } =
        Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";

    [RelayCommand]
    private async Task SignInAsync()
    {
        ErrorMessage = null;
        // The email needs some non-space text, but the password only has to be non-empty, so an
        // all-space password is still sent.
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
        {
            ErrorMessage = "Enter your email and password.";
            return;
        }
        IsBusy = true;
        try
        {
            var outcome = await _auth.LoginAsync(Email, Password);
            if (outcome.MfaRequired)
            {
                _pendingUserId = outcome.UserId;
                TwoFactorDestination = outcome.Destination;
                // Clears a code left from an earlier attempt before the code step appears.
                TwoFactorCode = string.Empty;
                IsTwoFactorStep = true;
            }
            else if (outcome.Success) SignedIn?.Invoke(this, EventArgs.Empty);
            else ErrorMessage = outcome.Error;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task VerifyTwoFactorAsync()
    {
        ErrorMessage = null;
        if (string.IsNullOrWhiteSpace(TwoFactorCode))
        {
            ErrorMessage = "Enter the verification code.";
            return;
        }
        IsBusy = true;
        try
        {
            // The request always asks to remember the device; this form has no choice for it.
            var outcome = await _auth.VerifyMfaAsync(_pendingUserId, TwoFactorCode, remember: true);
            if (outcome.Success) SignedIn?.Invoke(this, EventArgs.Empty);
            else ErrorMessage = outcome.Error;
        }
        finally { IsBusy = false; }
    }
}
