/*
 * Tests the Notifications and Logs pages against the shared portal fixture. Unless a test passes
 * another clock, a FakeTimeProvider is fixed at SeedNow, so date windows and default ranges line
 * up with the seeded rows. xUnit builds the class once per test, while the fixture and its store
 * are shared. For that reason the constructor reloads the two notification tables from the seed
 * file, so read marks from one test do not carry into the next. The notification tests check that
 * the page, the NotificationBadgeService and the server agree on unread counts. The log tests
 * cover searches, summary text, and Excel output read back through ClosedXML, including
 * LogExcelExporter called directly.
 */
using ClosedXML.Excel;
using Microsoft.Extensions.Time.Testing;
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

public sealed class NotificationsLogsPageTests : IClassFixture<PortalFixture>
{
    /// <summary>The day the seeded notifications and punches were written around.</summary>
    private static readonly DateTimeOffset SeedNow = new(2026, 12, 13, 12, 0, 0, TimeSpan.Zero);

    private readonly PortalFixture _portal;

    public NotificationsLogsPageTests(PortalFixture portal)
    {
        _portal = portal;
        // Each test starts from the seeded notifications and read state.
        var seed = PortalStore.Load(_portal.Store.SeedPath!);
        foreach (var name in new[] { "notifications", "staff_notifications" })
        {
            // Every row is removed first, so rows added by an earlier test, such as a new
            // assignment notice, are dropped too.
            _portal.Store[name].RemoveWhere(_ => true);
            foreach (var row in seed[name].All()) _portal.Store[name].Add(row);
        }
    }

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    private static HybridDataService Hybrid()
    {
        // A GUID in the folder name gives each page its own cache and settings file.
        var dir = Path.Combine(Path.GetTempPath(), "notif-logs-tests-" + Guid.NewGuid().ToString("N"));
        return new HybridDataService(new ResponseCache(dir), new AppSettings(Path.Combine(dir, "settings.json")));
    }

    /// <summary>The Notifications page as App builds it, opened, with the shell's badge refreshed.</summary>
    private async Task<(NotificationsPageViewModel Vm, NotificationBadgeService Badge, PortalApiClient Api)> OpenNotificationsAsync(TimeProvider? clock = null)
    {
        var (api, auth) = await _portal.SignInAsync();
        var badge = new NotificationBadgeService(api, auth);
        // Refreshed before the page is built, so the badge starts from the server's unread count.
        await badge.RefreshAsync();
        // Tests can pass TimeProvider.System in place of the fake SeedNow clock.
        var vm = new NotificationsPageViewModel(api, auth, Hybrid(), badge, clock ?? new FakeTimeProvider(SeedNow));
        await vm.OnNavigatedToAsync(CancellationToken.None);
        return (vm, badge, api);
    }

    /// <summary>
    /// Single throws for a missing or repeated title.
    /// </summary>
    private static NotificationItemViewModel Item(NotificationsPageViewModel vm, string title) => vm.Items.Single(i => i.Title == title);

    [Fact]
    public async Task Notifications_merge_inbox_and_staff_newest_first_with_the_badge_showing_the_same_unread_count()
    {
        var (vm, badge, _) = await OpenNotificationsAsync();

        // The inbox row from October is outside the 30-day window.
        Assert.Equal(["Morning digest", "Task due tomorrow", "Product photos uploaded", "Weekly hours report"], vm.Items.Select(i => i.Title));
        // The header gives the total, then the unread count after a separator.
        Assert.Equal("4 notifications · 3 unread", vm.HeaderText);
        Assert.Equal(3, badge.UnreadCount);

        var staff = Item(vm, "Product photos uploaded");
        // The staff row carries a reference id and is shown as a link to a task.
        Assert.Equal(("Sam uploaded the first product photos.", "2", true), (staff.Summary, staff.Row.RefId, staff.IsTaskLink));
        Assert.Equal("mdi-robot-outline", Item(vm, "Morning digest").Glyph);
        Assert.Equal("2 open tasks, 1 due this week.", Item(vm, "Morning digest").BodyText);
    }

    [Fact]
    public async Task Opening_one_marks_it_read_and_mark_all_read_clears_the_count_and_badge()
    {
        var (vm, badge, api) = await OpenNotificationsAsync();

        // Selecting marks the row read at once, and both the page and the badge drop from 3 to 2
        // unread.
        vm.Selected = Item(vm, "Task due tomorrow");
        Assert.Equal((true, 2, 2), (vm.Selected.IsRead, vm.UnreadCount, badge.UnreadCount));
        // The row changes at once; the server's mark may still be on its way.
        for (var i = 0; i < 200 && await api.GetUnreadNotificationCountAsync() != 2; i++) await Task.Delay(25);
        // The loop above polls because the server-side mark is sent in the background.
        Assert.Equal(2, await api.GetUnreadNotificationCountAsync());

        await vm.MarkAllReadCommand.ExecuteAsync(null);
        // With nothing unread, the header drops its unread part and shows only the total.
        Assert.Equal((0, 0, "4 notifications"), (vm.UnreadCount, badge.UnreadCount, vm.HeaderText));
        Assert.All(vm.Items, i => Assert.True(i.IsRead));
        Assert.Equal(0, await api.GetUnreadNotificationCountAsync());
    }

    [Fact]
    public async Task A_failed_mark_read_rolls_back_the_row_the_count_and_the_badge()
    {
        var (vm, badge, _) = await OpenNotificationsAsync();
        // The staff row behind "Product photos uploaded" is removed from the store, so marking it
        // read on the server fails.
        _portal.Store["staff_notifications"].Remove(1);

        var item = Item(vm, "Product photos uploaded");
        vm.Selected = item;
        // The failure comes from a background call, so the test waits for the error message.
        await Until(() => vm.ErrorMessage is not null);
        // The rollback restores the unread state, the count of 3 on both page and badge, and the
        // unread glyph.
        Assert.Equal((false, 3, 3), (item.IsRead, vm.UnreadCount, badge.UnreadCount));
        Assert.Equal("mdi-email-outline", item.Glyph);
    }

    [Fact]
    public async Task Assigning_a_task_notifies_the_member_and_view_task_opens_that_task()
    {
        var (vm, badge, api) = await OpenNotificationsAsync(TimeProvider.System);
        // Assigning the task adds a notification on the server; the page only sees it after the
        // refresh, and the badge goes from 3 to 4.
        await api.AddTaskStaffAssigneeAsync(5, 1);
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(4, badge.UnreadCount);

        PortalTask? opened = null;
        vm.OpenTaskRequested += (_, t) => opened = t;
        vm.Selected = Item(vm, "You were assigned a task");
        // ViewTask raises OpenTaskRequested with the task behind the selected notification.
        await vm.ViewTaskCommand.ExecuteAsync(null);
        Assert.Equal((5L, "Proofread catalogue"), (opened!.TaskId, opened.Task));
    }

    private async Task<LogsPageViewModel> OpenLogsAsync()
    {
        var (api, auth) = await _portal.SignInAsync();
        // The fake clock makes the page's default date ranges relative to SeedNow.
        var vm = new LogsPageViewModel(api, auth, Hybrid(), new FakeTimeProvider(SeedNow));
        await vm.OnNavigatedToAsync(CancellationToken.None);
        return vm;
    }

    [Fact]
    public async Task Logs_search_the_account_then_one_customer_and_punches_for_everyone_then_one_member()
    {
        var vm = await OpenLogsAsync();
        // The default log range holds no entries, while the default punch range holds four punches
        // totalling 20 hours.
        Assert.Equal("0 entries · 0m logged", vm.LogsSummary);
        Assert.Equal("4 punches · 20h 0m worked", vm.PunchesSummary);

        (vm.LogStart, vm.LogEnd) = (new DateTime(2026, 1, 1), new DateTime(2026, 2, 1));
        // With no customer chosen, the search covers the whole account.
        await vm.SearchLogsCommand.ExecuteAsync(null);
        Assert.Equal("7 entries · 15h 50m logged", vm.LogsSummary);

        vm.SelectedCustomer = vm.Customers.Single(c => c.Label == "Blue River Clinic");
        await vm.SearchLogsCommand.ExecuteAsync(null);
        // Narrowing to one customer leaves 3 of the 7 entries, 380 minutes, which shows as 6h 20m.
        Assert.Equal("3 entries · 6h 20m logged", vm.LogsSummary);
        var first = vm.Logs[0];
        Assert.Equal(("Sam Staff", "Blue River Clinic", "Import patient contact list", "Development", 200),
            (first.UserName, first.CompanyName, first.TaskName, first.ServiceName, first.TotalMinutes));

        vm.SelectedStaff = vm.Staff.Single(s => s.Label == "Sam Staff");
        await vm.SearchPunchesCommand.ExecuteAsync(null);
        // Filtering punches to one staff member leaves 3 of the 4.
        Assert.Equal("3 punches · 11h 30m worked", vm.PunchesSummary);
        Assert.Equal(["Sam Staff"], vm.Punches.Select(p => p.Name).Distinct());
        Assert.Equal("Missed clock-out", vm.Punches[^1].Note);
    }

    [Fact]
    public async Task Each_list_exports_to_the_chosen_file_and_an_empty_range_says_there_is_nothing()
    {
        var vm = await OpenLogsAsync();
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        var picked = 0;
        // Replaces the save picker with one that counts its calls and opens the same temp file
        // each time.
        vm.PickSaveStreamAsync = (_, _) => { picked++; return Task.FromResult<Stream?>(File.Create(path)); };

        await vm.ExportLogsCommand.ExecuteAsync(null);
        // With no log rows, the export stops before the picker is shown, so picked stays 0.
        Assert.Equal((0, "Nothing to export. Search for a date range with entries first."), (picked, vm.ExportMessage));

        await vm.ExportPunchesCommand.ExecuteAsync(null);
        // Punches are already loaded on open, so they export without a search.
        Assert.Equal("Exported 4 rows.", vm.ExportMessage);
        using (var book = new XLWorkbook(path))
        {
            var sheet = book.Worksheet("Time Clock Logs");
            // Rows 2 to 5 hold the four punches and row 6 is the Total row.
            Assert.Equal(["Sam", "Sam", "Alex", "Sam", "Total"], Enumerable.Range(2, 5).Select(r => sheet.Cell(r, 1).GetString()));
        }

        (vm.LogStart, vm.LogEnd) = (new DateTime(2026, 1, 1), new DateTime(2026, 2, 1));
        await vm.SearchLogsCommand.ExecuteAsync(null);
        // File.Create truncates the same path, so this workbook replaces the punch export.
        await vm.ExportLogsCommand.ExecuteAsync(null);
        Assert.Equal("Exported 7 rows.", vm.ExportMessage);
        using (var book = new XLWorkbook(path))
        {
            var sheet = book.Worksheet("Time Logs");
            // Sheet rows follow the view model's order; with 7 data rows in rows 2 to 8, the Total
            // row is row 9.
            Assert.Equal(vm.Logs.Select(l => l.TaskName), Enumerable.Range(2, 7).Select(r => sheet.Cell(r, 4).GetString()));
            Assert.Equal("Total", sheet.Cell(9, 1).GetString());
        }
    }

    [Fact]
    public void Exporter_writes_the_columns_hours_and_clock_states_with_a_subtotal_row()
    {
        using var logs = new MemoryStream();
        // The exporter is called directly with a single row, with no page involved.
        LogExcelExporter.WriteActivityLogs([new PortalTimeLog
        {
            UserName = "Sam Staff", CompanyName = "Acme", GroupName = "Site", TaskName = "Draft", ServiceName = "Design",
            TotalMinutes = 95, LogDate = new DateTime(2026, 1, 9), Note = "n",
        }], logs);
        var sheet = new XLWorkbook(logs).Worksheet(1);
        Assert.Equal(["Entry Person", "Account", "Project", "Task", "Type", "Logged Minutes", "Hours", "Log Time", "Log Date", "Note"],
            sheet.Row(1).CellsUsed().Select(c => c.GetString()));
        // 95 minutes gives 95 / 60 = 1.583… hours, stored as 1.58, and the Log Time text 1h 35m.
        Assert.Equal((95d, 1.58, "1h 35m", new DateTime(2026, 1, 9)),
            (sheet.Cell(2, 6).GetDouble(), sheet.Cell(2, 7).GetDouble(), sheet.Cell(2, 8).GetString(), sheet.Cell(2, 9).GetDateTime()));
        // SUBTOTAL with function 109 sums only visible cells, over the data rows, here just F2.
        Assert.Equal("SUBTOTAL(109,F2:F2)", sheet.Cell(3, 6).FormulaA1);

        using var clock = new MemoryStream();
        var start = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero);
        LogExcelExporter.WriteTimeClock([
            new TimeClockEntry { FirstName = "Sam", ClockedIn = true, ClockInTime = start },
            new TimeClockEntry { FirstName = "Sam", ClockInTime = start, MissedClockout = true, Note = "ignored" },
        ], clock);
        sheet = new XLWorkbook(clock).Worksheet(1);
        Assert.Equal(["First Name", "Last Name", "Clock In", "Clock Out", "Work Time (Minutes)", "Hours", "Note"],
            sheet.Row(1).CellsUsed().Select(c => c.GetString()));
        // A clocked-in entry shows "Clocked in" as its clock-out text. A missed clock-out has an
        // empty clock-out, and its Note column shows "Missed clock-out" in place of the given
        // "ignored".
        Assert.Equal(("Clocked in", "", "Missed clock-out"), (sheet.Cell(2, 4).GetString(), sheet.Cell(3, 4).GetString(), sheet.Cell(3, 7).GetString()));
    }
}
