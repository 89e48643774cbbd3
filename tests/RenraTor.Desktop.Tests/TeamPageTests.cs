/*
 * Tests TeamPageViewModel against the fixture's portal, with a FakeTimeProvider so the periodic
 * work-in-progress refresh fires only when a test advances the clock. OpenTeamAsync signs in,
 * builds the page on its own cache folder and navigates to it with a cancellation source. The
 * caller then disposes that source with using. Member details load in the background after
 * ViewMemberCommand, so tests poll with Until before asserting.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Time.Testing;
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

public sealed class TeamPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public TeamPageTests(PortalFixture portal) => _portal = portal;

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    /// <summary>The Team page as App builds it, on its own cache folder and a clock the test drives.</summary>
    private static TeamPageViewModel NewPage(PortalApiClient api, AuthState auth, FakeTimeProvider clock)
    {
        // Each page gets a new GUID-named folder for its cache and settings file.
        var dir = Path.Combine(Path.GetTempPath(), "team-tests-" + Guid.NewGuid().ToString("N"));
        var hybrid = new HybridDataService(new ResponseCache(dir), new AppSettings(Path.Combine(dir, "settings.json")));
        return new TeamPageViewModel(api, auth, hybrid, clock);
    }

    private async Task<(TeamPageViewModel Vm, PortalApiClient Api, CancellationTokenSource Visit)> OpenTeamAsync(FakeTimeProvider? clock = null)
    {
        var (api, auth) = await _portal.SignInAsync();
        // A fresh FakeTimeProvider never advances on its own, so no refresh tick happens unless
        // the test calls Advance.
        var vm = NewPage(api, auth, clock ?? new FakeTimeProvider());
        var visit = new CancellationTokenSource();
        await vm.OnNavigatedToAsync(visit.Token);
        return (vm, api, visit);
    }

    private static PortalTeamSummary Member(TeamPageViewModel vm, string name) => vm.Members.Single(m => m.UserName == name);

    [Fact]
    public async Task Team_page_lists_each_member_with_figures_and_the_work_in_progress_with_its_count()
    {
        var (vm, _, visit) = await OpenTeamAsync();
        using (visit)
        {
            Assert.Equal(["Alex Admin", "Sam Staff"], vm.Members.Select(m => m.UserName));
            var alex = Member(vm, "Alex Admin");
            // Alex's four figures are compared as one tuple, so a failure reports all of them
            // together.
            Assert.Equal((2, 2, 1, "Light"), (alex.OpenTasks, alex.PinnedTasks, alex.FocusTasks, alex.Workload));
            Assert.Equal((1L, "Draft home page layout"), (alex.MostImportantTaskId, alex.MostImportantTask));

            var work = Assert.Single(vm.WorkInProgress);
            Assert.Equal(("Sam Staff", "Import patient contact list", 3L), (work.UserName, work.Title, work.TaskId));
            Assert.Equal("Active Work In Progress (1)", vm.WorkInProgressHeader);
            Assert.Null(vm.ErrorMessage);
        }
    }

    [Fact]
    public async Task Opening_a_member_shows_activity_by_service_lifetime_hours_stats_and_focus_tasks_and_back_returns()
    {
        var (vm, _, visit) = await OpenTeamAsync();
        using (visit)
        {
            vm.ViewMemberCommand.Execute(Member(vm, "Alex Admin"));
            Assert.True(vm.HasMember);
            // ViewMember switches the view at once; stats, activity bars and focus tasks arrive
            // afterwards.
            await Until(() => vm.MemberStats is not null && !vm.IsLoadingMember);

            // Bars: labelled services only, largest first; lifetime hours also count the unlabelled 0.5h (9.5 rounds to 10).
            Assert.Equal(["Development 5h", "Design 4h"], vm.MemberActivity.Select(b => $"{b.Service} {b.HoursDisplay}"));
            // The largest bar takes the full width of 320.
            Assert.Equal(320, vm.MemberActivity[0].BarWidth);
            Assert.Equal("10", vm.LifetimeHours);
            Assert.Equal((2, 2), (vm.MemberStats!.OpenTasks, vm.MemberStats.PastDue));
            Assert.Equal([1L, 2L], vm.MemberFocusTasks.Select(t => t.TaskId).Order());

            vm.BackToTeamCommand.Execute(null);
            Assert.True(vm.IsOverview);
            Assert.Empty(vm.MemberActivity);
            // Going back clears the member data, and the lifetime hours show a dash.
            Assert.Equal("—", vm.LifetimeHours);
        }
    }

    [Fact]
    public async Task Most_important_work_in_progress_and_focus_tasks_each_open_as_full_tasks()
    {
        var (vm, _, visit) = await OpenTeamAsync();
        using (visit)
        {
            var opened = new List<PortalTask>();
            vm.OpenTaskRequested += (_, t) => opened.Add(t);
            var alex = Member(vm, "Alex Admin");

            await vm.OpenMostImportantTaskCommand.ExecuteAsync(alex);
            await vm.OpenWorkTaskCommand.ExecuteAsync(vm.WorkInProgress[0]);
            // A summary with MostImportantTaskId 0 opens nothing, which is why only three tasks
            // end up opened.
            await vm.OpenMostImportantTaskCommand.ExecuteAsync(new PortalTeamSummary { MostImportantTaskId = 0 });
            vm.ViewMemberCommand.Execute(alex);
            await Until(() => vm.MemberFocusTasks.Count == 2);
            vm.OpenFocusTaskCommand.Execute(vm.MemberFocusTasks[0]);

            Assert.Equal(["Draft home page layout", "Import patient contact list"], opened.Take(2).Select(t => t.Title));
            // Focus tasks are passed on as the same instances rather than fetched again.
            Assert.Same(vm.MemberFocusTasks[0], opened[2]);
            Assert.Equal(3, opened.Count);
        }
    }

    [Fact]
    public async Task Work_in_progress_refreshes_on_the_next_tick()
    {
        var clock = new FakeTimeProvider();
        var (vm, _, visit) = await OpenTeamAsync(clock);
        // Adds a work-in-progress row for user 1 straight into the fixture's store, so the next
        // refresh returns two rows.
        var added = _portal.Store["work_in_progress"].Add(new JsonObject
        {
            ["progress_id"] = Guid.NewGuid().ToString(), ["task_id"] = 1, ["user_id"] = 1,
            ["platform_account_id"] = 1, ["start_date"] = DateTimeOffset.UtcNow,
        });
        try
        {
            using (visit)
            {
                Assert.Single(vm.WorkInProgress);
                // Advancing the fake clock 20 seconds fires the refresh. The reload itself
                // completes asynchronously, hence Until.
                clock.Advance(TimeSpan.FromSeconds(20));
                await Until(() => vm.WorkInProgressCount == 2);
                Assert.Equal(["Alex Admin", "Sam Staff"], vm.WorkInProgress.Select(w => w.UserName));
                Assert.Equal("Active Work In Progress (2)", vm.WorkInProgressHeader);
            }
        }
        finally
        {
            // Removing the row in finally keeps the seeded single entry for the other tests.
            _portal.Store["work_in_progress"].Remove(added.GetLong("id")!.Value);
        }
    }

    [Fact]
    public async Task Switching_member_cancels_the_earlier_members_load()
    {
        var (vm, _, visit) = await OpenTeamAsync();
        using (visit)
        {
            vm.ViewMemberCommand.Execute(Member(vm, "Alex Admin"));
            // Sam is opened right after Alex. The extra 200 ms gives a still-running Alex load
            // time to land, so the assertions show that only Sam's data remains.
            vm.ViewMemberCommand.Execute(Member(vm, "Sam Staff"));
            await Until(() => vm.MemberStats is not null && !vm.IsLoadingMember);
            await Task.Delay(200);

            Assert.Equal(["Development", "Support"], vm.MemberActivity.Select(b => b.Service));
            Assert.Equal("6", vm.LifetimeHours);
            Assert.Empty(vm.MemberFocusTasks);
            Assert.Null(vm.ErrorMessage);
        }
    }

    [Fact]
    public async Task A_failing_summary_shows_the_error_and_stops_loading()
    {
        var (api, auth) = await _portal.SignInAsync();
        // A token the portal does not know makes the summary request fail.
        api.SessionToken = "expired";
        var vm = NewPage(api, auth, new FakeTimeProvider());
        using var visit = new CancellationTokenSource();

        await vm.OnNavigatedToAsync(visit.Token);

        Assert.Equal("Couldn't load team activity.", vm.ErrorMessage);
        Assert.False(vm.IsLoading);
        Assert.Empty(vm.Members);
    }
}
