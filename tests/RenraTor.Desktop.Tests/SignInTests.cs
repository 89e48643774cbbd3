/*
 * Exercises sign-in and session restore against the fixture's portal, each test writing its
 * session to its own temporary file. Tests drive either AuthService directly or LoginViewModel,
 * which moves from a credentials step to a two-factor step. The code is then read back from the
 * fixture's session store with PeekCode. Two AuthService instances built by NewAuth share only
 * that file, which is how restore after sign-out is checked.
 */
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Tests;

public sealed class SignInTests : IClassFixture<PortalFixture>, IDisposable
{
    private readonly PortalFixture _portal;
    /// <summary>
    /// The GUID keeps each test's session file apart. xUnit creates a new class instance per test,
    /// so every test starts with no saved session unless it writes one.
    /// </summary>
    private readonly string _sessionFile = Path.Combine(Path.GetTempPath(), $"renrator-session-{Guid.NewGuid():N}.json");

    public SignInTests(PortalFixture portal) => _portal = portal;

    /// <summary>
    /// File.Delete does not throw when the file is absent, so tests that never saved a session
    /// still dispose cleanly.
    /// </summary>
    public void Dispose() => File.Delete(_sessionFile);

    private AuthService NewAuth(AuthState state) =>
        new(_portal.NewClient(), new TokenStore(_sessionFile), state);

    [Fact]
    public async Task Start_without_a_saved_session_asks_for_sign_in()
    {
        var state = new AuthState();
        // With no session file, restore reports false and the state stays unauthenticated.
        Assert.False(await NewAuth(state).TryRestoreSessionAsync());
        Assert.False(state.IsAuthenticated);
    }

    [Fact]
    public async Task Password_then_the_printed_code_signs_in()
    {
        var state = new AuthState();
        var vm = new LoginViewModel(NewAuth(state)) { Email = PortalFixture.AdminEmail, Password = PortalFixture.Password };
        var signedIn = false;
        vm.SignedIn += (_, _) => signedIn = true;

        // Correct credentials do not sign in yet: the view model switches to the two-factor step
        // and names where the code was sent.
        await vm.SignInCommand.ExecuteAsync(null);
        Assert.True(vm.IsTwoFactorStep);
        Assert.False(vm.IsCredentialsStep);
        Assert.Contains("renrator.local", vm.TwoFactorDestination);

        // state.UserId may still be unset before verification, so the code lookup falls back to
        // user 1.
        vm.TwoFactorCode = _portal.Sessions.PeekCode(state.UserId ?? 1)!;
        await vm.VerifyTwoFactorCommand.ExecuteAsync(null);
        Assert.True(signedIn);
        Assert.Equal(PortalFixture.AdminEmail, state.User!.StrEmail);
    }

    [Fact]
    public async Task Wrong_password_and_empty_fields_stay_on_the_form_with_a_message()
    {
        var vm = new LoginViewModel(NewAuth(new AuthState())) { Email = PortalFixture.AdminEmail, Password = "wrong" };
        await vm.SignInCommand.ExecuteAsync(null);
        // A wrong password and an empty field give different messages, and both keep the
        // credentials step showing.
        Assert.Equal("Invalid email or password.", vm.ErrorMessage);
        Assert.True(vm.IsCredentialsStep);

        vm.Password = "";
        await vm.SignInCommand.ExecuteAsync(null);
        Assert.Equal("Enter your email and password.", vm.ErrorMessage);
        Assert.True(vm.IsCredentialsStep);
    }

    [Fact]
    public async Task Wrong_code_is_refused_and_a_used_code_does_not_work_twice()
    {
        var auth = NewAuth(new AuthState());
        var first = await auth.LoginAsync(PortalFixture.AdminEmail, PortalFixture.Password);
        var code = _portal.Sessions.PeekCode(first.UserId)!;

        // The wrong code is chosen so it can never equal the issued one: if the real code is
        // 000000, the test sends 111111 instead.
        var wrong = await auth.VerifyMfaAsync(first.UserId, code == "000000" ? "111111" : "000000", remember: true);
        Assert.False(wrong.Success);
        Assert.Equal("Invalid verification code.", wrong.Error);

        Assert.True((await auth.VerifyMfaAsync(first.UserId, code, remember: true)).Success);
        // Replaying a code that already succeeded fails, so each code works once.
        Assert.False((await auth.VerifyMfaAsync(first.UserId, code, remember: true)).Success);
    }

    [Fact]
    public async Task Saved_session_opens_directly_until_sign_out()
    {
        // The fixture signs in and writes the session to this test's file, as an earlier launch of
        // the app would have.
        await _portal.SignInAsync(_sessionFile);

        var state = new AuthState();
        var auth = NewAuth(state);
        Assert.True(await auth.TryRestoreSessionAsync());
        Assert.Equal(1, state.UserId);

        await auth.LogoutAsync();
        Assert.False(state.IsAuthenticated);
        // Logout clears both the in-memory state and the file, so a new AuthService has nothing to
        // restore.
        Assert.False(File.Exists(_sessionFile));
        Assert.False(await NewAuth(new AuthState()).TryRestoreSessionAsync());
    }

    [Fact]
    public async Task Session_the_server_no_longer_knows_is_dropped()
    {
        // This token was never issued by the portal. Restore must be refused by the server and
        // must then drop the stored token.
        await new TokenStore(_sessionFile).SaveAsync(new StoredSession { Token = "forgotten", User = new() { IntUserID = 1 } });

        var state = new AuthState();
        Assert.False(await NewAuth(state).TryRestoreSessionAsync());
        Assert.False(state.IsAuthenticated);
        // Reloading the file shows the token was removed, not merely ignored.
        Assert.False((await new TokenStore(_sessionFile).LoadAsync()).HasToken);
    }
}
