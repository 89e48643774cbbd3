/*
 * Exercises the time clock widget, the Settings page, the Admin page and the main window's
 * sign-out against the fixture's portal, each test signing in anew through AuthService with the
 * seeded credentials. Each test instance writes to its own settings file, deleted in Dispose,
 * while the portal store is shared across the class, so tests that punch the clock or change a
 * password put them back afterwards. Tests marked AvaloniaFact run on Avalonia's headless UI
 * thread and use UntilAsync to pump it, because the clock widget posts its poll results there
 * rather than setting them directly.
 */
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

/// <summary>The time clock, the Settings page and the Account page against the stand-in.</summary>
public sealed class SettingsAccountTimeClockTests : IClassFixture<PortalFixture>, IDisposable
{
    private readonly PortalFixture _portal;
    /// <summary>
    /// xUnit creates a new instance for every test, so the Guid gives each test its own settings
    /// file.
    /// </summary>
    private readonly string _settingsFile = Path.Combine(Path.GetTempPath(), $"renrator-settings-{Guid.NewGuid():N}.json");

    public SettingsAccountTimeClockTests(PortalFixture portal) => _portal = portal;

    public void Dispose() => File.Delete(_settingsFile);

    private async Task<(PortalApiClient Api, AuthState State, AuthService Auth)> SignInAsync(
        string email = PortalFixture.AdminEmail, string password = PortalFixture.Password)
    {
        var (api, state) = (_portal.NewClient(), new AuthState());
        // The session is stored beside the settings file, and remember is off.
        var auth = new AuthService(api, new TokenStore(_settingsFile + ".session"), state);
        var first = await auth.LoginAsync(email, password);
        // The MFA code is read from the portal's sessions instead of being delivered anywhere.
        Assert.True((await auth.VerifyMfaAsync(first.UserId, _portal.Sessions.PeekCode(first.UserId)!, false)).Success);
        return (api, state, auth);
    }

    /// <summary>
    /// Each call builds a new page over the same settings file; the hybrid-mode test relies on that
    /// to see a stored value.
    /// </summary>
    private SettingsPageViewModel Settings((PortalApiClient Api, AuthState State, AuthService Auth) s) =>
        new(s.Auth, s.State, new AppSettings(_settingsFile), new UpdateService(s.Api), s.Api);

    /// <summary>Runs posted UI work until the condition holds (the widget posts its poll results).</summary>
    private static async Task UntilAsync(Func<bool> condition)
    {
        // At most 200 rounds of 25 ms, about 5 seconds; each round runs posted UI work, and the
        // final assertion fails if the condition never held.
        for (var i = 0; i < 200 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(condition());
    }

    [AvaloniaFact]
    public async Task Clock_in_shows_the_shift_in_a_restarted_program_then_clock_out()
    {
        var s = await SignInAsync();
        // The first widget is disposed at the end of this block, so only the restarted one polls
        // afterwards.
        using (var clock = new TimeClockWidgetViewModel(s.Api, s.State))
        {
            // Waits for the first load so the punch acts on a known state.
            await UntilAsync(() => !clock.IsLoading);
            await clock.ClockPunchCommand.ExecuteAsync(null);
            await UntilAsync(() => clock.IsClockedIn);
            Assert.NotEmpty(clock.WorkTimeStr);
            Assert.NotEmpty(clock.ClockInDisplay);
        }

        // A new session and widget, so the open shift can only come from the portal.
        var again = await SignInAsync();
        using var restarted = new TimeClockWidgetViewModel(again.Api, again.State);
        await UntilAsync(() => restarted.IsClockedIn);
        await restarted.ClockPunchCommand.ExecuteAsync(null);
        // Clocking out also clears the worked-time text.
        await UntilAsync(() => !restarted.IsClockedIn && restarted.WorkTimeStr == "");
    }

    [AvaloniaFact]
    public async Task A_poll_answer_that_lands_after_sign_out_leaves_the_clock_cleared()
    {
        var s = await SignInAsync();
        // Clocks in straight through the API, without any widget.
        var punch = new TimeClockPunchRequest { UserId = s.State.User!.IntUserID, PlatformAccountId = s.State.User.PlatformAccountId, Type = "general", PunchTime = DateTimeOffset.Now };
        await s.Api.ClockPunchAsync(punch);
        try
        {
            var answer = new TaskCompletionSource();
            // Holds back only the last-punch request the widget sends when it starts.
            var api = _portal.HookedClient(s.Api, r => r.RequestUri!.AbsolutePath.EndsWith("/timeClock/last") ? answer.Task : Task.CompletedTask);
            using var clock = new TimeClockWidgetViewModel(api, s.State);
            // Signs out while that poll is still waiting.
            s.State.Set(null);
            Dispatcher.UIThread.RunJobs();
            answer.SetResult();
            // About 500 ms (20 × 25) of pumping, so the released answer has time to be posted and
            // handled.
            for (var i = 0; i < 20; i++) { await Task.Delay(25); Dispatcher.UIThread.RunJobs(); }
            // The late answer that says clocked in does not fill the cleared clock again.
            Assert.False(clock.IsClockedIn);
            Assert.Equal("", clock.WorkTimeStr);
        }
        finally
        {
            // The same punch again, in finally, so the shared portal is not left with this user
            // clocked in.
            await s.Api.ClockPunchAsync(punch);
        }
    }

    [Fact]
    public async Task Profile_shows_the_portal_fields_and_a_saved_phone_is_there_on_reopen()
    {
        var s = await SignInAsync();
        var vm = Settings(s);
        await vm.OnNavigatedToAsync(default);
        // Profile fields come from the portal, and the admin may edit them.
        Assert.Equal(("Alex", "1 Main Street", "62701"), (vm.FirstName, vm.Address, vm.Zip));
        Assert.True(vm.CanEditProfile);
        // The microphone section exists only where MicCapture does (Windows).
        Assert.Equal(MicCapture.IsSupported, vm.IsMicConfigSupported);
        Assert.Equal(MicCapture.IsSupported, vm.MicDevices.Count > 0);

        vm.MobilePhone = "555-0142";
        await vm.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("Changes saved.", vm.ProfileInfo);

        // A fresh session and page still show the saved phone, so it was stored in the portal.
        var reopened = Settings(await SignInAsync());
        await reopened.OnNavigatedToAsync(default);
        Assert.Equal("555-0142", reopened.MobilePhone);
    }

    [Fact]
    public async Task Profile_refuses_a_mismatched_password_and_an_empty_first_name_and_a_new_password_signs_in()
    {
        // Signs in as the other seeded user, so the admin's password is left alone.
        var vm = Settings(await SignInAsync("sam@renrator.local"));
        await vm.OnNavigatedToAsync(default);
        (vm.NewPassword, vm.ConfirmPassword) = ("N3w#Pass", "other");
        await vm.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("Passwords do not match.", vm.ProfileError);

        (vm.FirstName, vm.ConfirmPassword) = ("", "N3w#Pass");
        await vm.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("First name, last name and email are required.", vm.ProfileError);

        vm.FirstName = "Sam";
        await vm.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("Changes saved. Your password was updated.", vm.ProfileInfo);
        // Signing in with the new password proves the portal took it.
        await SignInAsync("sam@renrator.local", "N3w#Pass");
        // Puts the shared password back on credential row 2, so later sign-ins in this class keep
        // working.
        _portal.Store["credentials"].Update(2, new JsonObject { ["password"] = PortalFixture.Password });
    }

    [Fact]
    public async Task Offline_profile_load_leaves_editing_off()
    {
        var vm = Settings(await SignInAsync());
        // Offline only while the page loads, restored in finally.
        NetworkStatus.ReportPortalReachable(false);
        try { await vm.OnNavigatedToAsync(default); }
        finally { NetworkStatus.ReportPortalReachable(true); }
        Assert.False(vm.CanEditProfile);
        Assert.StartsWith("You're offline.", vm.ProfileInfo);
        // The name still fills in, though editing stays off.
        Assert.Equal("Alex", vm.FirstName);
    }

    [Fact]
    public async Task Offline_hybrid_mode_stays_on_after_a_restart()
    {
        var s = await SignInAsync();
        // The setter writes straight to the settings file: a fresh AppSettings over that file and
        // a new page both read it back.
        Settings(s).OfflineHybridMode = true;
        Assert.True(new AppSettings(_settingsFile).EnableOfflineHybridMode);
        Assert.True(Settings(s).OfflineHybridMode);
    }

    [Fact]
    public async Task Update_check_reports_the_feed_release_downloads_it_with_progress_and_is_up_to_date_without_one()
    {
        var s = await SignInAsync();
        var vm = Settings(s);
        await vm.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.True(vm.UpdateAvailable);
        // The portal's release feed offers 1.1.0.
        Assert.Equal("Version 1.1.0 is available.", vm.UpdateStatus);

        var progress = new List<double>();
        var release = (await new UpdateService(s.Api).CheckAsync()).Release!;
        // SyncProgress reports inline, unlike Progress<T>, which posts to a captured context, so
        // the list is complete when the await returns.
        await new UpdateService(s.Api).DownloadAndInstallAsync(release, new SyncProgress(progress.Add));
        Assert.Equal(100, progress[^1]);
        // The downloaded file lands in the temp folder under a name with the version.
        Assert.StartsWith("RenraTor Desktop 1.1.0", File.ReadAllText(Path.Combine(Path.GetTempPath(), "RenraTor.Desktop-1.1.0.txt")));

        // Lowering the feed's release to 1.0.0 turns the next check into up to date.
        _portal.Store["releases"].Update(1, new JsonObject { ["version"] = "1.0.0" });
        await vm.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.False(vm.UpdateAvailable);
        Assert.Equal("You're up to date (v1.0.0).", vm.UpdateStatus);
    }

    [AvaloniaFact]
    public async Task Settings_sign_out_returns_the_shell_to_sign_in()
    {
        var s = await SignInAsync();
        var settings = Settings(s);
        using var clock = new TimeClockWidgetViewModel(s.Api, s.State);
        // A shell holding just the settings page, sharing the signed-in state and a clock widget.
        var shell = new MainWindowViewModel([settings], s.Auth, s.State, new NotificationBadgeService(s.Api, s.State), clock);
        var signedOut = 0;
        shell.SignedOut += (_, _) => signedOut++;

        await settings.SignOutCommand.ExecuteAsync(null);
        // SignedOut may arrive through the UI thread, so pumps until it has fired exactly once.
        await UntilAsync(() => signedOut == 1);
        Assert.False(s.State.IsAuthenticated);
    }

    [Fact]
    public async Task Admin_lists_searches_invites_edits_and_removes_users_but_not_themself()
    {
        var s = await SignInAsync();
        var vm = new AdminPageViewModel(s.Api, s.State);
        await vm.OnNavigatedToAsync(default);
        // The seeded admin may manage users.
        Assert.True(vm.CanManage);
        Assert.Contains(vm.Users, u => u.Email == "sam@renrator.local");
        vm.SearchText = "sam";
        Assert.Equal("Sam Staff", Assert.Single(vm.Users).FullName);
        // Clears the search so the full list shows again.
        vm.SearchText = "";

        (vm.InviteFirstName, vm.InviteLastName, vm.InviteEmail) = ("Casey", "New", "casey@renrator.local");
        // The invited user appears in the list at once.
        await vm.InviteUserCommand.ExecuteAsync(null);
        var casey = Assert.Single(vm.Users, u => u.Email == "casey@renrator.local");

        // The row saves a role change by itself when it is set, so the test waits until that row
        // is idle before the next change.
        casey.SelectedRole = AccountRoleOption.For("projectmanager");
        await UntilIdleAsync(casey);
        casey.Support = true;
        await UntilIdleAsync(casey);
        vm.AccountPhone = "555-0777";
        await vm.UpdateAccountCommand.ExecuteAsync(null);
        Assert.Equal("Account details saved.", vm.AccountSaveMessage);

        // Reloading confirms the role, the support flag and the account phone were stored.
        await vm.OnNavigatedToAsync(default);
        casey = vm.Users.Single(u => u.Email == "casey@renrator.local");
        Assert.Equal(("projectmanager", true, "555-0777"), (casey.SelectedRole.Value, casey.Support, vm.AccountPhone));

        var self = vm.Users.Single(u => u.IsSelf);
        // A remove request on one's own row is ignored and starts no confirmation.
        vm.RequestRemoveCommand.Execute(self);
        Assert.False(self.ConfirmingRemove);
        vm.RequestRemoveCommand.Execute(casey);
        // Removal takes two steps, request then confirm.
        await vm.ConfirmRemoveCommand.ExecuteAsync(casey);
        Assert.DoesNotContain(vm.Users, u => u.Email == "casey@renrator.local");
        // Reloading confirms the portal deleted the user too.
        await vm.OnNavigatedToAsync(default);
        Assert.DoesNotContain(vm.Users, u => u.Email == "casey@renrator.local");
    }

    [Fact]
    public async Task Non_admin_sees_the_users_without_managing_and_a_refused_role_save_rolls_back()
    {
        var sam = await SignInAsync("sam@renrator.local");
        var vm = new AdminPageViewModel(sam.Api, sam.State);
        await vm.OnNavigatedToAsync(default);
        // A non-admin sees the list but may not manage it, and is not shown as unauthorized.
        Assert.False(vm.CanManage);
        Assert.False(vm.IsUnauthorized);

        var admin = vm.Users.Single(u => u.Email == PortalFixture.AdminEmail);
        // The portal refuses this role change, so both the selected role and the model's role roll
        // back and the page shows the refusal.
        admin.SelectedRole = AccountRoleOption.For("user");
        await UntilIdleAsync(admin);
        Assert.Equal(("admin", "admin"), (admin.SelectedRole.Value, admin.Model.Role));
        Assert.Equal("Only an admin of this account can do that.", vm.ModelError);
    }

    private static async Task UntilIdleAsync(AccountUserRowViewModel row)
    {
        // Polls up to 200 × 25 ms, about 5 seconds.
        for (var i = 0; i < 200 && row.IsBusy; i++) await Task.Delay(25);
        Assert.False(row.IsBusy);
    }

    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        /// <summary>
        /// Calls the callback inline, so no report arrives after the download returns.
        /// </summary>
        public void Report(double value) => report(value);
    }
}
