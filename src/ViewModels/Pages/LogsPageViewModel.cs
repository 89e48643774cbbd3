/*
 * Loads two filtered lists for the logs page, activity time logs and time-clock punches, through
 * HybridDataService, keyed by account, filter id and date range, and exports either list to an
 * Excel file. On each navigation it sets default ranges and "All" filter options once, then runs
 * the picker, log and punch loads together. Picker loads rebuild the customer and staff options
 * and keep the current selection by id. Exports copy the shown rows, build the workbook in memory
 * on a worker thread, then copy it into a stream from the shell's save dialog.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>Logs page: activity logs and time clock, tabbed.</summary>
public sealed partial class LogsPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Guards the one-time setup, so coming back to the page keeps the ranges and filters the user
    /// chose.
    /// </summary>
    private bool _initialized;

    [ObservableProperty] private int _selectedTabIndex;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _exportMessage;

    // Activity logs
    [ObservableProperty] private bool _isLoadingLogs;
    [ObservableProperty] private DateTime? _logStart;
    [ObservableProperty] private DateTime? _logEnd;
    [ObservableProperty] private LogFilterOption? _selectedCustomer;
    [ObservableProperty] private string _logsSummary = string.Empty;

    // Time clock
    [ObservableProperty] private bool _isLoadingPunches;
    [ObservableProperty] private DateTime? _punchStart;
    [ObservableProperty] private DateTime? _punchEnd;
    [ObservableProperty] private LogFilterOption? _selectedStaff;
    [ObservableProperty] private string _punchesSummary = string.Empty;

    public LogsPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid, TimeProvider clock)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
        _clock = clock;
    }

    public override string NavKey => "logs";
    public override string Title => "Logs";

    /// <summary>Shell-provided save-dialog bridge for the Excel export buttons.</summary>
    public Func<string, CancellationToken, Task<Stream?>>? PickSaveStreamAsync { get; set; }

    public ObservableCollection<LogFilterOption> Customers { get; } = [];
    public ObservableCollection<PortalTimeLog> Logs { get; } = [];
    public ObservableCollection<LogFilterOption> Staff { get; } = [];
    public ObservableCollection<PunchRowViewModel> Punches { get; } = [];

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        // With no signed-in user nothing is set up or loaded, and _initialized stays false.
        var user = _auth.User;
        if (user is null)
        {
            return;
        }

        if (!_initialized)
        {
            // Default log range spans the last 30 days.
            var today = _clock.GetLocalNow().Date;
            // Activity logs default to 30 days before today through the day after today; punches
            // default to 7 days before today through the day after.
            LogStart = today.AddDays(-30);
            LogEnd = today.AddDays(1);
            PunchStart = today.AddDays(-7);
            PunchEnd = today.AddDays(1);
            Customers.Add(LogFilterOption.All("All customers"));
            Staff.Add(LogFilterOption.All("All staff"));
            // Index 0 is the "All" option just added, which is the only item at this point.
            SelectedCustomer = Customers[0];
            SelectedStaff = Staff[0];
            _initialized = true;
        }

        ErrorMessage = null;
        // The three loads run together. Each of them reads its own filter and dates when it
        // starts, and each catches its own failures apart from cancellation.
        await Task.WhenAll(
                LoadPickersAsync(user.IntUserID, user.PlatformAccountId, ct),
                LoadLogsAsync(ct),
                LoadPunchesAsync(ct))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Customers load before staff, so a failure in the customer load also skips the staff load.
    /// Both failures are swallowed, and only cancellation escapes. The account id is cast to int
    /// for the customer cache key and call.
    /// </summary>
    private async Task LoadPickersAsync(int userId, long accountId, CancellationToken ct)
    {
        try
        {
            await _hybrid.LoadListAsync(
                $"customers:{userId}:{(int)accountId}",
                ct2 => _portal.ListCustomersAsync(userId, (int)accountId, ct2),
                (list, _) => ReplaceOptions(
                    Customers,
                    list.Where(c => c.IsActive)
                        .OrderBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase)
                        .Select(c => new LogFilterOption(c.CompanyId, c.DisplayName)),
                    () => SelectedCustomer,
                    v => SelectedCustomer = v),
                ct).ConfigureAwait(true);

            await _hybrid.LoadListAsync(
                $"account-users:{accountId}",
                ct2 => _portal.GetAccountUsersAsync(accountId, ct2),
                (list, _) => ReplaceOptions(
                    Staff,
                    list.OrderBy(u => u.FullName, StringComparer.OrdinalIgnoreCase)
                        .Select(u => new LogFilterOption(u.UserId, u.FullName)),
                    () => SelectedStaff,
                    v => SelectedStaff = v),
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Pickers are non-critical for the initial load state.
        }
    }

    /// <summary>
    /// Keeps the existing first entry, the "All" option, then adds the new options after it. The
    /// selection is restored by id: if id 42 was selected and the new list has id 42, that new
    /// instance is selected; if not, "All" is selected. An empty target gets a fresh "All" option.
    /// </summary>
    private static void ReplaceOptions(
        ObservableCollection<LogFilterOption> target,
        IEnumerable<LogFilterOption> options,
        Func<LogFilterOption?> getSelected,
        Action<LogFilterOption?> setSelected)
    {
        // No selection counts as id 0.
        var selectedId = getSelected()?.Id ?? 0;
        var all = target.Count > 0 ? target[0] : LogFilterOption.All("All");
        target.Clear();
        target.Add(all);
        foreach (var option in options)
        {
            target.Add(option);
        }

        setSelected(target.FirstOrDefault(o => o.Id == selectedId) ?? all);
    }

    /// <summary>
    /// Does nothing unless a user is signed in and both dates are set.
    /// </summary>
    private async Task LoadLogsAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null || LogStart is not { } start || LogEnd is not { } end)
        {
            return;
        }

        // Customer 0 = whole-account scan across every customer.
        var companyId = SelectedCustomer?.Id ?? 0;
        IsLoadingLogs = true;
        try
        {
            await _hybrid.LoadListAsync(
                $"logs-activity:{user.PlatformAccountId}:{companyId}:{start:yyyyMMdd}:{end:yyyyMMdd}",
                ct2 => companyId == 0
                    ? _portal.GetAccountTimeLogsAsync(user.PlatformAccountId, start, end, ct2)
                    : _portal.GetCompanyTimeLogsAsync(user.IntUserID, companyId, start, end, ct2),
                (rows, _) =>
                {
                    Logs.Clear();
                    // Newest log date first; entries on the same date are ordered by user name.
                    foreach (var row in rows.OrderByDescending(r => r.LogDate).ThenBy(r => r.UserName))
                    {
                        Logs.Add(row);
                    }

                    var totalMinutes = rows.Sum(r => r.TotalMinutes);
                    // For example, 3 rows totalling 125 minutes give "3 entries · 2h 5m logged".
                    LogsSummary = $"{rows.Count} entries · {FormatMinutes(totalMinutes)} logged";
                    // Clears the loading flag as soon as rows are applied, without waiting for
                    // LoadListAsync to return; the finally block clears it on every other path.
                    IsLoadingLogs = false;
                },
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load activity logs.";
        }
        finally
        {
            IsLoadingLogs = false;
        }
    }

    private async Task LoadPunchesAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null || PunchStart is not { } start || PunchEnd is not { } end)
        {
            return;
        }

        // When staffId is 0 the account-wide call is used, but the request still carries the
        // signed-in user's id as UserId.
        var staffId = SelectedStaff?.Id ?? 0;
        // The DateTimeOffset constructor takes its offset from each date's Kind, so the local
        // dates from GetLocalNow().Date get the local offset.
        var request = new PunchRangeRequest
        {
            AccountId = user.PlatformAccountId,
            UserId = staffId == 0 ? user.IntUserID : staffId,
            Start = new DateTimeOffset(start),
            End = new DateTimeOffset(end),
        };

        IsLoadingPunches = true;
        try
        {
            await _hybrid.LoadListAsync(
                $"logs-punches:{user.PlatformAccountId}:{staffId}:{start:yyyyMMdd}:{end:yyyyMMdd}",
                // Staff 0 = whole-account punches.
                ct2 => staffId == 0
                    ? _portal.GetAccountPunchesAsync(request, ct2)
                    : _portal.GetUserPunchesAsync(request, ct2),
                (rows, _) =>
                {
                    Punches.Clear();
                    // Newest clock-in first; each entry is wrapped in a row view model whose Entry
                    // the punch export reads back.
                    foreach (var row in rows.OrderByDescending(r => r.ClockInTime))
                    {
                        Punches.Add(new PunchRowViewModel(row));
                    }

                    var minutes = rows.Sum(r => r.WorkTimeMinutes);
                    // Same format as the log summary, built from each punch's WorkTimeMinutes.
                    PunchesSummary = $"{rows.Count} punches · {FormatMinutes(minutes)} worked";
                    IsLoadingPunches = false;
                },
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load time clock activity.";
        }
        finally
        {
            IsLoadingPunches = false;
        }
    }

    /// <summary>
    /// Reloads with the current range and filter; the cache key follows them.
    /// </summary>
    [RelayCommand]
    private Task SearchLogsAsync(CancellationToken ct) => LoadLogsAsync(ct);

    [RelayCommand]
    private Task SearchPunchesAsync(CancellationToken ct) => LoadPunchesAsync(ct);

    // Each export copies its rows here, on the UI thread, so a search that refills the list while
    // the workbook is written on a worker thread changes nothing in the file.
    [RelayCommand]
    private Task ExportLogsAsync(CancellationToken ct)
    {
        var rows = Logs.ToArray();
        return ExportAsync(
            $"Time Logs {RangeLabel(LogStart, LogEnd)}.xlsx",
            rows.Length,
            stream => LogExcelExporter.WriteActivityLogs(rows, stream), ct);
    }

    [RelayCommand]
    private Task ExportPunchesAsync(CancellationToken ct)
    {
        // Unwraps the row view models to their TimeClockEntry values on the UI thread, so the
        // worker thread never touches the collection.
        var punches = Punches.Select(p => p.Entry).ToArray();
        return ExportAsync(
            $"Time Clock Logs {RangeLabel(PunchStart, PunchEnd)}.xlsx",
            punches.Length,
            stream =>
            {
                var entries = new List<TimeClockEntry>();
                entries.AddRange(punches);
                LogExcelExporter.WriteTimeClock(entries, stream);
            }, ct);
    }

    /// <summary>
    /// Checks run in this order: the old message is cleared, zero rows produce a hint, a missing
    /// dialog bridge or a cancelled dialog (a null stream) return silently, and only then is the
    /// workbook written.
    /// </summary>
    private async Task ExportAsync(string fileName, int rowCount, Action<Stream> write, CancellationToken ct)
    {
        ExportMessage = null;
        if (rowCount == 0)
        {
            ExportMessage = "Nothing to export. Search for a date range with entries first.";
            return;
        }

        if (PickSaveStreamAsync is null)
        {
            return;
        }

        try
        {
            // await using disposes the chosen stream when the export ends, whether it succeeds or
            // fails.
            await using var stream = await PickSaveStreamAsync(fileName, ct).ConfigureAwait(true);
            if (stream is null)
            {
                return;
            }

            // The workbook is fully built in memory first, so a failure while writing it leaves
            // the chosen file unwritten.
            using var buffer = new MemoryStream();
            await Task.Run(() => write(buffer), ct).ConfigureAwait(true);
            // The buffer must be rewound before copying, or nothing would be copied.
            buffer.Position = 0;
            await buffer.CopyToAsync(stream, ct).ConfigureAwait(true);
            ExportMessage = $"Exported {rowCount} rows.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorReporter.Capture("LogsExport", ex);
            // Failures are reported under "LogsExport". IOException gets the file-in-use hint; any
            // other error gets the general message.
            ExportMessage = ex is IOException
                ? "Couldn't save the file. If it's open in Excel, close it and try again."
                : "Couldn't export the logs.";
        }
    }

    /// <summary>
    /// Both dates use the invariant MM-dd-yyyy form; if either date is missing the label is empty
    /// and the file name has no range.
    /// </summary>
    private static string RangeLabel(DateTime? start, DateTime? end)
        => start is { } s && end is { } e
            ? s.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture) + " to " + e.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture)
            : string.Empty;


    /// <summary>
    /// Rounds to the nearest whole minute with Math.Round's default to-even rule: 45.4 gives "45m",
    /// 59.6 rounds to 60 and gives "1h 0m", and 150 gives "2h 30m".
    /// </summary>
    internal static string FormatMinutes(double minutes)
    {
        var total = (int)Math.Round(minutes);
        return total < 60 ? $"{total}m" : $"{total / 60}h {total % 60}m";
    }
}
