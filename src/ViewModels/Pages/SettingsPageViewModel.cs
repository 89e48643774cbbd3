/*
 * Backs the settings page: checking for and installing app updates, editing the signed-in user's
 * portal profile, theme and notification choices, the offline hybrid mode flag, choosing and
 * testing a microphone, and signing out. On navigation, OnNavigatedToAsync fills the profile
 * fields from the cached login token, builds the microphone list, then replaces the fields with a
 * fresh portal profile when online. Editing is gated by CanEditProfile, and SaveProfileAsync only
 * runs once a portal profile has been loaded as the baseline. For updates, CheckForUpdatesAsync
 * stores the found release, which UpdateNowAsync then downloads and installs. AppSettings is
 * shared state that the hybrid-mode toggle and the microphone choice write into directly.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Models.Updates;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

public sealed partial class SettingsPageViewModel : PageViewModel
{
    private readonly IAuthService _authService;
    private readonly AuthState _auth;
    private readonly AppSettings _settings;
    private readonly IUpdateService _updates;
    private readonly IPortalApi _portal;

    [ObservableProperty] private bool _isCheckingUpdate;
    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanUpdate))]
    private bool _updateAvailable;
    [ObservableProperty] private string? _updateStatus;
    /// <summary>
    /// Set only by a check that found a release; UpdateNowAsync returns early while this is null.
    /// </summary>
    private ReleaseInfo? _pendingUpdate;

    // ---- My profile (editable) ----
    [ObservableProperty] private string _firstName = string.Empty;
    [ObservableProperty] private string _lastName = string.Empty;
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _mobilePhone = string.Empty;
    [ObservableProperty] private string _address = string.Empty;
    [ObservableProperty] private string _city = string.Empty;
    [ObservableProperty] private string _state = string.Empty;
    [ObservableProperty] private string _zip = string.Empty;
    [ObservableProperty] private bool _mobileOptIn;
    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _confirmPassword = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditProfile))]
    private bool _isProfileLoading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditProfile))]
    private bool _isSavingProfile;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditProfile))]
    private bool _profileLoaded;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditProfile))]
    private bool _isOffline;
    [ObservableProperty] private string? _profileInfo;
    [ObservableProperty] private string? _profileError;
    /// <summary>
    /// Non-null only after a fetch whose user id matched, or after a successful save;
    /// SaveProfileAsync refuses to run without it.
    /// </summary>
    private PortalUserProfile? _loadedProfile;

    // Read-only account details.
    [ObservableProperty] private string _role = string.Empty;
    [ObservableProperty] private string _accountName = string.Empty;
    [ObservableProperty] private string _planType = string.Empty;

    [ObservableProperty] private bool _enableNotifications = true;
    [ObservableProperty] private string _themePreference = "System";
    public IReadOnlyList<string> ThemeOptions { get; } = ["System", "Light", "Dark"];

    [ObservableProperty] private bool _offlineHybridMode;

    // Microphone capture configuration.
    public ObservableCollection<MicDeviceOption> MicDevices { get; } = new();
    public bool IsMicConfigSupported => Services.MicCapture.IsSupported;
    [ObservableProperty] private MicDeviceOption? _selectedMicDevice;
    [ObservableProperty] private bool _isTestingMic;
    [ObservableProperty] private string? _micTestResult;

    public SettingsPageViewModel(
        IAuthService authService,
        AuthState auth,
        AppSettings settings,
        IUpdateService updates,
        IPortalApi portal)
    {
        _authService = authService;
        _auth = auth;
        _settings = settings;
        _updates = updates;
        _portal = portal;
        // Assigning the backing field rather than the property skips OnOfflineHybridModeChanged,
        // so building the view model does not write the value back into settings.
        _offlineHybridMode = _settings.EnableOfflineHybridMode;
    }

    public override string NavKey => "settings";
    public override string Title => "Settings";
    public string CurrentVersion => _updates.CurrentVersion;
    /// <summary>
    /// IsUpdating has no NotifyPropertyChangedFor attribute, so UpdateNowAsync raises the CanUpdate
    /// change by hand whenever it flips IsUpdating.
    /// </summary>
    public bool CanUpdate => UpdateAvailable && !IsUpdating;

    partial void OnOfflineHybridModeChanged(bool value)
    {
        _settings.EnableOfflineHybridMode = value;
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        // Ignores a second request while a check is still in flight.
        if (IsCheckingUpdate) return;
        IsCheckingUpdate = true;
        UpdateStatus = "Checking for updates…";
        // Cleared up front so a stale "available" state is not shown during the check or after it
        // fails.
        UpdateAvailable = false;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the bound properties set
            // below change there.
            var result = await _updates.CheckAsync(CancellationToken.None).ConfigureAwait(true);
            // Needs both the flag and a release; a true flag with a null release falls through to
            // the up-to-date message.
            if (result is { UpdateAvailable: true, Release: not null })
            {
                _pendingUpdate = result.Release;
                UpdateAvailable = true;
                UpdateStatus = $"Version {result.Release.Version} is available.";
            }
            else
            {
                UpdateStatus = $"You're up to date (v{_updates.CurrentVersion}).";
            }
        }
        catch (Exception ex)
        {
            UpdateStatus = "Couldn't check for updates: " + ex.Message;
            ErrorReporter.Capture("Settings.CheckUpdate", ex);
        }
        finally { IsCheckingUpdate = false; }
    }

    [RelayCommand]
    private async Task UpdateNowAsync()
    {
        // There is nothing to install without a prior successful check.
        if (_pendingUpdate is null || IsUpdating) return;
        IsUpdating = true; OnPropertyChanged(nameof(CanUpdate));
        UpdateStatus = "Downloading update…";
        try
        {
            // Progress<T> posts callbacks to the context it was created on; F0 rounds, so a
            // reported 42.6 shows as "43%".
            var progress = new Progress<double>(p => UpdateStatus = $"Downloading update… {p:F0}%");
            var ok = await _updates.DownloadAndInstallAsync(_pendingUpdate, progress, CancellationToken.None).ConfigureAwait(true);
            UpdateStatus = ok
                ? "Installer opened — click Update to finish."
                : "Couldn't install the update. Try again or download from the website.";
        }
        catch (Exception ex)
        {
            UpdateStatus = "Update failed: " + ex.Message;
            ErrorReporter.Capture("Settings.Update", ex);
        }
        finally { IsUpdating = false; OnPropertyChanged(nameof(CanUpdate)); }
    }
    /// <summary>
    /// All four inputs carry NotifyPropertyChangedFor, so bindings to this value refresh whenever
    /// any one of them changes.
    /// </summary>
    public bool CanEditProfile => ProfileLoaded && !IsProfileLoading && !IsSavingProfile && !IsOffline;

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        // Seed the read-only account card from the cached session immediately,
        // then overwrite with a fresh profile when the network is available.
        var user = _auth.User;
        // With no signed-in user, nothing is populated, not even the microphone list.
        if (user is null) return;
        // Seeding from the token first means the fields show values even when the portal fetch
        // fails or the app is offline.
        PopulateFromToken(user);
        PopulateMicDevices();
        await LoadProfileAsync(user.IntUserID, ct).ConfigureAwait(true);
    }

    /// <summary>
    /// Leaves MobileOptIn, the password fields and ProfileLoaded untouched, so editing stays off
    /// until the portal profile arrives.
    /// </summary>
    private void PopulateFromToken(LoginToken user)
    {
        FirstName = user.StrFirstName ?? string.Empty;
        LastName = user.StrLastName ?? string.Empty;
        Email = user.StrEmail ?? string.Empty;
        MobilePhone = user.StrMobilePhone ?? string.Empty;
        Address = user.StrAddress ?? string.Empty;
        City = user.StrCity ?? string.Empty;
        State = user.StrState ?? string.Empty;
        Zip = user.StrZip ?? string.Empty;
        Role = user.Role ?? string.Empty;
        AccountName = user.PlatformAccountName ?? string.Empty;
        PlanType = user.PlanType ?? string.Empty;
    }

    private async Task LoadProfileAsync(int userId, CancellationToken ct)
    {
        // Connectivity is re-read on every load; returning early here keeps editing disabled
        // through IsOffline, whatever ProfileLoaded holds.
        IsOffline = !NetworkStatus.IsOnline;
        if (IsOffline)
        {
            SetProfileStatus("You're offline. Reconnect to save changes — cached data is read-only.",
                isError: false);
            return;
        }

        IsProfileLoading = true;
        try
        {
            // Exceptions from the fetch are not caught here and reach the caller of
            // OnNavigatedToAsync; the finally block still clears the loading flag.
            var profile = await _portal.GetUserProfileAsync(userId, ct).ConfigureAwait(true);

            // Strict: only enable editing on a confirmed, matching profile — otherwise
            // a failed fetch could leave a blank form that saves over real data.
            if (profile is null || profile.IntUserID != userId)
            {
                ProfileLoaded = false;
                SetProfileStatus(
                    "Couldn't load your full profile from the portal, so editing is disabled. Reopen Settings to retry.",
                    isError: true);
                return;
            }

            _loadedProfile = profile;
            FirstName = profile.StrFirstName ?? string.Empty;
            LastName = profile.StrLastName ?? string.Empty;
            Email = profile.StrEmail ?? string.Empty;
            MobilePhone = profile.StrMobilePhone ?? string.Empty;
            Address = profile.StrAddress ?? string.Empty;
            City = profile.StrCity ?? string.Empty;
            State = profile.StrState ?? string.Empty;
            Zip = profile.StrZip ?? string.Empty;
            MobileOptIn = profile.BitMobileOptIn;
            // Any half-typed password is discarded on every successful load.
            NewPassword = string.Empty;
            ConfirmPassword = string.Empty;
            ProfileLoaded = true;
            // Passing null clears both the info and the error message.
            SetProfileStatus(null, isError: false);
        }
        finally { IsProfileLoading = false; }
    }

    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        var user = _auth.User;
        // Without the loaded baseline the save is refused, matching the rule that only a confirmed
        // profile can be overwritten.
        if (user is null || _loadedProfile is null || IsSavingProfile) return;

        // Connectivity is checked again because it may have changed since the profile was loaded.
        IsOffline = !NetworkStatus.IsOnline;
        if (IsOffline)
        {
            SetProfileStatus("You're offline. Reconnect to save changes — cached data is read-only.",
                isError: true);
            return;
        }

        // Only these three fields are required; the others may be blank and are sent as empty
        // strings after trimming.
        if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName) || string.IsNullOrWhiteSpace(Email))
        {
            SetProfileStatus("First name, last name and email are required.", isError: true);
            return;
        }

        // The confirmation is compared only when a new password is entered; a whitespace-only
        // entry still counts as a change and is sent untrimmed.
        bool changingPassword = !string.IsNullOrEmpty(NewPassword);
        if (changingPassword && NewPassword != ConfirmPassword)
        {
            SetProfileStatus("Passwords do not match.", isError: true);
            return;
        }

        // The user id comes from the session user, not from the form.
        var body = new PortalUserProfile
        {
            IntUserID = user.IntUserID,
            StrFirstName = FirstName.Trim(),
            StrLastName = LastName.Trim(),
            StrEmail = Email.Trim(),
            StrAddress = Address.Trim(),
            StrCity = City.Trim(),
            StrState = State.Trim(),
            StrZip = Zip.Trim(),
            StrMobilePhone = MobilePhone.Trim(),
            BitMobileOptIn = MobileOptIn,
            // Empty string lets the portal keep the existing password; only send
            // the new one when the user is actually changing it.
            StrPassword = changingPassword ? NewPassword : string.Empty,
        };

        IsSavingProfile = true;
        SetProfileStatus("Saving changes…", isError: false);
        try
        {
            // The save uses CancellationToken.None, so leaving the page does not cancel it; a
            // non-null return is treated as an error message and shown as is.
            var error = await _portal.UpdateUserProfileAsync(body, CancellationToken.None).ConfigureAwait(true);
            if (error is not null)
            {
                SetProfileStatus(error, isError: true);
                return;
            }

            // Mirror the saved values into the cached baseline so a repeat save
            // reflects the latest state rather than the original load snapshot.
            body.StrPassword = null;
            // The password is nulled first so the kept baseline does not hold it.
            _loadedProfile = body;
            NewPassword = string.Empty;
            ConfirmPassword = string.Empty;

            // Updates the cached login token in place, so PopulateFromToken on a later visit shows
            // the saved values; role, account and plan are left as they were.
            user.StrFirstName = body.StrFirstName;
            user.StrLastName = body.StrLastName;
            user.StrEmail = body.StrEmail;
            user.StrMobilePhone = body.StrMobilePhone;
            user.StrAddress = body.StrAddress;
            user.StrCity = body.StrCity;
            user.StrState = body.StrState;
            user.StrZip = body.StrZip;

            SetProfileStatus(changingPassword
                ? "Changes saved. Your password was updated."
                : "Changes saved.", isError: false);
        }
        catch (Exception ex)
        {
            SetProfileStatus("Couldn't save: " + ex.Message, isError: true);
            ErrorReporter.Capture("Settings.SaveProfile", ex);
        }
        finally { IsSavingProfile = false; }
    }

    /// <summary>
    /// At most one of the two messages is non-null at a time; null text clears both.
    /// </summary>
    private void SetProfileStatus(string? text, bool isError)
    {
        ProfileInfo = isError ? null : text;
        ProfileError = isError ? text : null;
    }

    // ---- Microphone config ----

    private void PopulateMicDevices()
    {
        // Clearing first keeps repeated navigation from duplicating entries; when capture is
        // unsupported, the list stays empty and the selection is not touched.
        MicDevices.Clear();
        if (!MicCapture.IsSupported) return;

        // Entry numbered -1, labelled "System default", is listed ahead of the enumerated devices.
        MicDevices.Add(new MicDeviceOption(-1, "System default"));
        foreach (var (number, name) in MicCapture.EnumerateInputDevices())
        {
            MicDevices.Add(new MicDeviceOption(number, name));
        }

        var preferred = _settings.PreferredMicDeviceNumber;
        // If the saved device number is no longer listed, selection falls back to the first entry,
        // the system default.
        SelectedMicDevice = MicDevices.FirstOrDefault(d => d.DeviceNumber == preferred)
                            ?? MicDevices.FirstOrDefault();
    }

    partial void OnSelectedMicDeviceChanged(MicDeviceOption? value)
    {
        // A null selection is ignored, so the stored preference is not overwritten with nothing.
        if (value is null) return;
        _settings.PreferredMicDeviceNumber = value.DeviceNumber;
        // Any change of device drops the previous test result, since it described another mic.
        MicTestResult = null;
    }

    [RelayCommand]
    private async Task TestMicAsync()
    {
        if (!MicCapture.IsSupported || SelectedMicDevice is null) return;
        IsTestingMic = true;
        MicTestResult = "Listening for 2 seconds…";
        try
        {
            // The using declaration disposes the capture when the method exits, including on an
            // exception.
            using var mic = new MicCapture();
            mic.Start(SelectedMicDevice.DeviceNumber);
            await Task.Delay(2000);
            var bytes = mic.Stop();
            var peak = mic.LastPeakSample;
            var byteCount = mic.LastPcmByteCount;

            // Under 1600 bytes counts as no audio, and a peak under 200 counts as silence. For
            // example, 64000 bytes with peak 150 reports "62 KB" (integer division) as silent,
            // while the same bytes with peak 5000 report OK.
            if (bytes is null || byteCount < 1600)
            {
                MicTestResult = $"No audio captured from {mic.DeviceName}.";
            }
            else if (peak < 200)
            {
                MicTestResult = $"Captured {byteCount / 1024} KB but it was silent (peak {peak}/32767). Speak louder or pick a different mic.";
            }
            else
            {
                MicTestResult = $"OK — heard {byteCount / 1024} KB, peak {peak}/32767, device: {mic.DeviceName}.";
            }
        }
        catch (Exception ex)
        {
            // Unlike the other handlers, this failure is shown to the user but not passed to
            // ErrorReporter.
            MicTestResult = "Test failed: " + ex.Message;
        }
        finally
        {
            IsTestingMic = false;
        }
    }

    [RelayCommand]
    private async Task SignOutAsync() => await _authService.LogoutAsync(default);
}
