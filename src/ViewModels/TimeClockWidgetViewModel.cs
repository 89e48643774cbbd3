using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using System.Threading;
using System.Threading.Tasks;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Sidebar time clock — the Clock In / Clock Out button plus the elapsed-time readout.
/// Talks to the portal: <c>GetLastPunch</c> on a 5-second poll and <c>ClockPunch</c>
/// when the button is pressed.
/// </summary>
public sealed partial class TimeClockWidgetViewModel : ObservableObject, IDisposable
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly System.Timers.Timer _pollTimer;
    private bool _running;

    [ObservableProperty]
    private bool _isLoading = true;

    [ObservableProperty]
    private bool _isClockedIn;

    [ObservableProperty]
    private string _workTimeStr = string.Empty;

    /// <summary>Whether a clock punch is currently in flight — disables the button.</summary>
    [ObservableProperty]
    private bool _isPunching;

    /// <summary>When the current shift started, or <c>default</c> when clocked out.</summary>
    [ObservableProperty]
    private DateTimeOffset _clockInTime;

    public TimeClockWidgetViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;

        // The timer starts disabled, and only Start enables it, so no poll runs before sign-in.
        _pollTimer = new System.Timers.Timer(5000) { AutoReset = true, Enabled = false };
        // With AutoReset the handler runs on a pool thread every five seconds, even while an
        // earlier refresh is still pending. RefreshAsync catches its own errors, so this async
        // handler doesn't throw.
        _pollTimer.Elapsed += async (_, _) => await RefreshAsync().ConfigureAwait(false);

        _auth.Changed += OnAuthChanged;
        if (_auth.IsAuthenticated)
        {
            Start();
        }
    }

    public string ButtonLabel => IsClockedIn ? "Clock Out" : "Clock In";

    public string ClockInDisplay =>
        ClockInTime != default ? ClockInTime.LocalDateTime.ToString("h:mm tt") : string.Empty;

    partial void OnIsClockedInChanged(bool value)
    {
        OnPropertyChanged(nameof(ButtonLabel));
    }

    partial void OnClockInTimeChanged(DateTimeOffset value)
    {
        OnPropertyChanged(nameof(ClockInDisplay));
    }

    private void OnAuthChanged(object? sender, EventArgs e)
    {
        // Posting keeps Start/Stop and the bound properties on the UI thread, whichever thread
        // raises Changed.
        Dispatcher.UIThread.Post(() =>
        {
            if (_auth.IsAuthenticated)
            {
                Start();
            }
            else
            {
                Stop();
            }
        });
    }

    private void Start()
    {
        // Repeated Changed events while signed in must not restart the timer or queue extra
        // refreshes.
        if (_running)
        {
            return;
        }

        _running = true;
        _pollTimer.Start();
        // This refresh runs at once instead of waiting five seconds for the first tick.
        _ = RefreshAsync();
    }

    private void Stop()
    {
        // Clearing the shown state means a signed-out user sees no earlier shift.
        _running = false;
        _pollTimer.Stop();
        IsClockedIn = false;
        WorkTimeStr = string.Empty;
        ClockInTime = default;
    }

    [RelayCommand]
    private async Task ClockPunchAsync()
    {
        var user = _auth.User;
        // IsPunching blocks a second press while a punch is still in flight.
        if (user is null || IsPunching)
        {
            return;
        }

        IsPunching = true;
        try
        {
            // Punch type "general", PunchTime = now.
            var request = new TimeClockPunchRequest
            {
                UserId = user.IntUserID,
                PlatformAccountId = user.PlatformAccountId,
                Type = "general",
                PunchTime = DateTimeOffset.Now,
            };

            // The state comes from the refresh below rather than from the reply.
            await _portal.ClockPunchAsync(request);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            // A failed punch is only reported. The readout stays as the last poll left it.
            ErrorReporter.Capture("TimeClock.Punch", ex);
        }
        finally
        {
            IsPunching = false;
        }
    }

    private async Task RefreshAsync()
    {
        var user = _auth.User;
        if (user is null)
        {
            return;
        }

        try
        {
            // ConfigureAwait(false) may resume off the UI thread, which is why the result is
            // posted back.
            var last = await _portal.GetLastPunchAsync(user.IntUserID, user.PlatformAccountId, "general").ConfigureAwait(false);
            Dispatcher.UIThread.Post(() =>
            {
                // A result that lands after sign-out (Stop) is dropped, so the cleared state stays.
                if (!_running) return;
                IsLoading = false;
                // A reply with UserId 0 counts the same as no punch history.
                if (last is null || last.UserId == 0)
                {
                    // No punch history at all — show the Clock In state with no offset.
                    IsClockedIn = false;
                    WorkTimeStr = string.Empty;
                    ClockInTime = default;
                    return;
                }

                IsClockedIn = last.ClockedIn;
                ClockInTime = last.ClockInTime;
                // An empty, "-" or "0s" reading shows as "just a minute" instead.
                WorkTimeStr = last.ClockedIn ? NormaliseWorkTime(last.WorkTimeStr) : string.Empty;
            });
        }
        catch (Exception ex)
        {
            ErrorReporter.Capture("TimeClock.Refresh", ex);
        }
    }

    /// <summary>
    /// For example, "0s" or "-" shows "just a minute", while "2h 15m" passes through unchanged.
    /// </summary>
    private static string NormaliseWorkTime(string raw) =>
        string.IsNullOrWhiteSpace(raw) || raw == "-" || raw == "0s" ? "just a minute" : raw;

    public void Dispose()
    {
        _pollTimer.Stop();
        _pollTimer.Dispose();
        // Unsubscribing stops AuthState from holding this instance and calling Start on a disposed
        // timer.
        _auth.Changed -= OnAuthChanged;
    }
}
