/*
 * Tests TicketsPageViewModel, which looks tickets up on the portal whenever a filter changes,
 * together with the new-ticket and editor flows around it. OpenAsync builds its own
 * PortalApiClient over a Recorder handler carrying the signed-in token, so tests can inspect the
 * request bodies sent to ticket endpoints. Ids changes one filter, waits while IsLoading is set,
 * and returns the shown ticket ids in page order joined by commas. An empty string means no rows.
 */
using System.Text.Json.Nodes;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

// Seeded tickets: open #6 (Cedar, assigned to Sam, billing), #7 (Blue River, bug+portal, in progress,
// Jan 18), #8 (Blue River, feature); completed #9 (Cedar, bug, Jan 8) and #10 (Blue River, Dec 20).
public sealed class TicketsPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public TicketsPageTests(PortalFixture portal) => _portal = portal;

    /// <summary>Keeps the ticket lookup bodies the client sends.</summary>
    private sealed class Recorder() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// Bodies are kept in send order; tests read the last one.
        /// </summary>
        public List<JsonObject> Sent { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Only paths containing /tickets/ are recorded, and each body is parsed as a JSON
            // object before the request is forwarded.
            if (request.RequestUri!.AbsolutePath.Contains("/tickets/"))
                Sent.Add(JsonNode.Parse(await request.Content!.ReadAsStringAsync(ct))!.AsObject());
            return await base.SendAsync(request, ct);
        }
    }

    /// <summary>The Tickets page as the shell opens it, signed in as the admin.</summary>
    private async Task<(TicketsPageViewModel Page, PortalApiClient Api, AuthState Auth)> OpenAsync(Recorder? recorder = null)
    {
        var (signedIn, auth) = await _portal.SignInAsync();
        // The recorder wraps a real HttpClientHandler, so requests still reach the portal at
        // BaseUrl.
        var api = new PortalApiClient(new HttpClient(recorder ?? new Recorder()) { BaseAddress = new Uri(_portal.BaseUrl) })
        {
            SessionToken = signedIn.SessionToken,
        };
        // Path.GetTempFileName creates a new empty file that serves as this page's settings path.
        var page = new TicketsPageViewModel(api, auth, new AppSettings(Path.GetTempFileName()));
        await page.OnNavigatedToAsync(CancellationToken.None);
        return (page, api, auth);
    }

    /// <summary>Sets a filter, then waits for the lookup it starts.</summary>
    private static async Task<string> Ids(TicketsPageViewModel page, Action change)
    {
        change();
        for (var i = 0; i < 200 && page.IsLoading; i++) await Task.Delay(20);
        Assert.False(page.IsLoading);
        return string.Join(",", page.FilteredTasks.Select(t => t.TaskId));
    }

    [Fact]
    public async Task Opens_with_the_open_tickets_of_the_account_and_their_count()
    {
        var (page, _, _) = await OpenAsync();

        // The test asserts at least three rows rather than an exact count, because other tests add
        // open tickets to the same portal.
        Assert.True(page.FilteredTasks.Count >= 3);
        Assert.Equal(page.FilteredTasks.Count, page.FilteredCount);
        Assert.All(page.FilteredTasks, t => Assert.True(t.IsTicket && !t.IsComplete));
        Assert.Equal("In progress", page.FilteredTasks.Single(t => t.TaskId == 7).StatusDisplay);
        // "All customers" is listed first, ahead of the companies themselves.
        Assert.Equal(["All customers", "Acme Manufacturing"], page.CompanyOptions.Take(2).Select(o => o.Label));
        Assert.Equal(["billing", "bug", "feature", "portal"], page.TagOptions.Select(o => o.Label));
        Assert.False(page.IsEmpty);
    }

    [Fact]
    public async Task Each_filter_narrows_reset_brings_all_back_and_no_match_shows_the_empty_state()
    {
        var (page, _, _) = await OpenAsync();
        var all = page.FilteredCount;
        var tag = (string name) => page.TagOptions.Single(o => o.Label == name);

        Assert.Equal("7", await Ids(page, () => page.StatusOptions.Single(o => o.Value == "inprogress").IsSelected = true));
        await page.ResetFiltersCommand.ExecuteAsync(null);
        Assert.Equal("8,7", await Ids(page, () => page.SelectedCompanyOption = page.CompanyOptions.Single(o => o.Label == "Blue River Clinic")));
        await page.ResetFiltersCommand.ExecuteAsync(null);
        Assert.Equal("6", await Ids(page, () => page.AssigneeFilterText = "sam"));
        await page.ResetFiltersCommand.ExecuteAsync(null);
        Assert.Equal("7", await Ids(page, () => page.SearchText = "login"));
        Assert.Empty(await Ids(page, () => page.SearchText = "no such ticket"));
        Assert.True(page.IsEmpty);
        await page.ResetFiltersCommand.ExecuteAsync(null);
        Assert.Equal(all, page.FilteredCount);

        // Tags match any by default: billing or feature gives 8 and 6. With bug added, requiring
        // all tags leaves nothing, since no ticket has all three.
        await Ids(page, () => tag("billing").IsSelected = true);
        Assert.Equal("8,6", await Ids(page, () => tag("feature").IsSelected = true));
        await Ids(page, () => tag("bug").IsSelected = true);
        Assert.Empty(await Ids(page, () => page.MatchAllTags = true));
        await page.ResetFiltersCommand.ExecuteAsync(null);

        // Created from 16 January to 18 January leaves only #7, so the To date includes its own
        // day.
        await Ids(page, () => page.FilterCreatedFrom = new DateTimeOffset(2026, 1, 16, 0, 0, 0, TimeSpan.Zero));
        Assert.Equal("7", await Ids(page, () => page.FilterCreatedTo = new DateTimeOffset(2026, 1, 18, 0, 0, 0, TimeSpan.Zero)));
        await page.ResetFiltersCommand.ExecuteAsync(null);
        Assert.Equal(all, page.FilteredCount);
        Assert.False(page.IsEmpty);
    }

    [Fact]
    public async Task Completed_lists_only_completed_tickets_and_narrows_by_completion_day()
    {
        var (page, api, _) = await OpenAsync();
        // A ticket completed now ranks ahead of #9 and #10. From 8 January keeps it and #9, and To
        // 8 January keeps only #9.
        var done = await api.AddTaskAsync(new NewTaskRequest { Task = "Reset a password", TaskType = "ticket", AccountId = 1, CompanyId = 2 });
        done.Status = "completed";
        await api.UpdateTaskAsync(done);

        await page.ToggleCompletedCommand.ExecuteAsync(null);
        Assert.True(page.IsCompletedFilter && !page.IsOpenFilter);
        Assert.Equal([done.TaskId, 9L, 10L], page.FilteredTasks.Select(t => t.TaskId));
        var jan8 = new DateTimeOffset(2026, 1, 8, 0, 0, 0, TimeSpan.Zero);
        Assert.Equal($"{done.TaskId},9", await Ids(page, () => page.FilterCompletedFrom = jan8));
        Assert.Equal("9", await Ids(page, () => page.FilterCompletedTo = jan8));

        await page.ToggleOpenCommand.ExecuteAsync(null);
        Assert.DoesNotContain(page.FilteredTasks, t => t.IsComplete);
    }

    [Fact]
    public async Task New_ticket_is_created_for_a_customer_and_requestor_and_lists()
    {
        var (page, api, auth) = await OpenAsync();
        var opened = false;
        page.NewRequested += (_, _) => opened = true;
        page.NewTicketCommand.Execute(null);
        Assert.True(opened);

        var form = new NewTaskViewModel(api, auth);
        await form.InitializeAsync(isTicket: true);
        form.SelectedCustomer = form.Customers.Single(c => c.Name == "Acme Manufacturing");
        // Requestors load in the background after a customer is picked, so the test polls until
        // the list is filled.
        for (var i = 0; i < 200 && form.Requestors.Count == 0; i++) await Task.Delay(20);
        form.SelectedRequestor = form.Requestors.Single(c => c.FirstName == "Priya");
        form.TaskTitle = "Printer driver missing";
        PortalTask? created = null;
        form.Created += (_, t) => created = t;
        await form.CreateCommand.ExecuteAsync(null);

        Assert.True(created!.IsTicket);
        // Acme Manufacturing is company 1 and the requestor Priya is client 2.
        Assert.Equal((1, 2), (created.CompanyId, created.ClientId));
        await page.ApplyCreatedAsync(created);
        Assert.Equal("New", page.FilteredTasks.Single(t => t.TaskId == created.TaskId).StatusDisplay);
    }

    [Fact]
    public async Task Editor_status_change_shows_in_the_row()
    {
        var (page, api, auth) = await OpenAsync();
        var ticket = await api.AddTaskAsync(new NewTaskRequest { Task = "Scanner offline", TaskType = "ticket", AccountId = 1, CompanyId = 3 });
        // LookupAsync reloads, so the ticket just added is in the list before it is opened.
        await page.LookupAsync();
        PortalTask? asked = null;
        page.EditRequested += (_, t) => asked = t;
        page.OpenTicketCommand.Execute(page.FilteredTasks.Single(t => t.TaskId == ticket.TaskId));

        var editor = new EditTaskViewModel(api, auth);
        editor.Load(asked!, isTicket: true);
        for (var i = 0; i < 200 && editor.AccountUsers.Count == 0; i++) await Task.Delay(20);
        PortalTask? saved = null;
        editor.Saved += (_, t) => saved = t;
        editor.SelectedStatus = "onhold";
        await editor.SaveCommand.ExecuteAsync(null);
        page.ApplyUpdate(saved!);

        Assert.Equal("On hold", page.FilteredTasks.Single(t => t.TaskId == ticket.TaskId).StatusDisplay);
    }

    [Fact]
    public async Task Request_carries_every_filter_and_only_the_current_modes_statuses_and_dates()
    {
        var recorder = new Recorder();
        var (page, _, _) = await OpenAsync(recorder);
        var day = new DateTimeOffset(2026, 1, 10, 0, 0, 0, TimeSpan.Zero);

        // Each filter is set in its own step. The last recorded body must then carry all of them
        // at once.
        await Ids(page, () => page.StatusOptions[0].IsSelected = true);
        await Ids(page, () => page.SelectedCompanyOption = page.CompanyOptions[1]);
        await Ids(page, () => page.AssigneeFilterText = " Sam ");
        await Ids(page, () => page.SearchText = "tax");
        await Ids(page, () => page.TagOptions[0].IsSelected = true);
        await Ids(page, () => page.MatchAllTags = true);
        await Ids(page, () => page.FilterCreatedFrom = page.FilterCompletedFrom = day);
        var open = recorder.Sent[^1];
        // The first status option is backlog, and the assignee text " Sam " is sent trimmed.
        Assert.Equal("""["backlog"]""", open["statuses"]!.ToJsonString());
        Assert.Equal((1, "Sam", "tax", """["billing"]""", true),
            ((int)open["company_id"]!, (string)open["team_member"]!, (string)open["keyword"]!, open["tags"]!.ToJsonString(), (bool)open["match_all_tags"]!));
        Assert.Equal((1L, 1), ((long)open["account_id"]!, (int)open["user_id"]!));
        Assert.NotNull(open["created_from"]);
        Assert.Null(open["completed_from"]);

        // Switching to completed sends an empty status list and only the completion dates.
        // created_from is left out even though it is still set.
        await page.ToggleCompletedCommand.ExecuteAsync(null);
        var completed = recorder.Sent[^1];
        Assert.Equal("[]", completed["statuses"]!.ToJsonString());
        Assert.Null(completed["created_from"]);
        Assert.NotNull(completed["completed_from"]);
    }

    [Fact]
    public async Task A_failed_lookup_shows_the_error()
    {
        var (_, auth) = await _portal.SignInAsync();
        // NewClient carries no session token, so the lookup is refused.
        var page = new TicketsPageViewModel(_portal.NewClient(), auth, new AppSettings(Path.GetTempFileName()));

        await page.OnNavigatedToAsync(CancellationToken.None);
        Assert.Equal("Couldn't load tickets.", page.ErrorMessage);
        Assert.False(page.IsLoading);
        Assert.Empty(page.CompanyOptions);
    }
}
