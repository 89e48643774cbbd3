using RenraTor.Desktop.Models;

namespace RenraTor.Desktop.Auth;

/// <summary>
/// Who is signed in. Changed is raised on sign-in, restore and sign-out.
/// </summary>
public sealed class AuthState
{
    public LoginToken? User { get; private set; }

    public int? UserId => User?.IntUserID;

    public long? PlatformAccountId => User?.PlatformAccountId;

    public bool IsAuthenticated => User is not null;

    public event EventHandler? Changed;

    public void Set(LoginToken? user)
    {
        User = user;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
