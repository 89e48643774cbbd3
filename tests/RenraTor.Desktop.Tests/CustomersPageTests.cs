/*
 * Drives the Customers page view model and its dialogs against the in-process portal from
 * PortalFixture, and asserts on both view-model state and the fixture's store. OpenPageAsync signs
 * in and builds the page with a fresh temp-folder cache and settings. It can also select a company
 * and then wait for that company's background loads. Dialogs are created on their own and do not
 * touch the page. After each save, the tests pass the result on through OnCustomerAdded,
 * OnCustomerEdited or the workspace's OnClientAdded. xUnit gives the whole class one PortalFixture
 * instance.
 */
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

public sealed class CustomersPageTests : IClassFixture<PortalFixture>
{
    /// <summary>
    /// The one fixture instance xUnit shares across every test in this class.
    /// </summary>
    private readonly PortalFixture _portal;

    public CustomersPageTests(PortalFixture portal) => _portal = portal;

    /// <summary>
    /// Polls the condition up to 200 times, 25 ms apart (about 5 seconds), then asserts it once
    /// more, so a condition that never holds fails the test instead of hanging it.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    /// <summary>The Customers page as App builds it, loaded, with <paramref name="company"/> selected (if given).</summary>
    private async Task<(CustomersPageViewModel Page, PortalApiClient Api, AuthState Auth)> OpenPageAsync(string? company = null)
    {
        // Signs in afresh on each call; the returned client and auth state are handed to the page
        // and to any dialogs the test builds.
        var (api, auth) = await _portal.SignInAsync();
        // A new temp folder per page keeps one test's cached responses and settings file away from
        // another's.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var hybrid = new HybridDataService(new ResponseCache(folder), new AppSettings(Path.Combine(folder, "settings.json")));
        var page = new CustomersPageViewModel(api, auth, hybrid);
        // Awaited so Customers is filled before a company is picked from it.
        await page.OnNavigatedToAsync(CancellationToken.None);
        if (company is not null)
        {
            // Single throws if the name is missing or appears twice, which fails the test at
            // setup.
            page.SelectedCustomer = page.Customers.Single(c => c.Name == company);
            // Selecting starts background loads. Waiting until the workspace reports the selected
            // company's id keeps assertions from seeing the previous company's tasks or clients.
            await Until(() => !page.IsTopTasksLoading && !page.Workspace.IsLoading && page.Workspace.CurrentCompanyId == page.SelectedCustomer.CompanyId);
        }
        return (page, api, auth);
    }

    /// <summary>
    /// Looks only in the currently visible client list, so it throws for a client hidden by the
    /// active-only filter.
    /// </summary>
    private static PortalClient Client(ClientsPageViewModel ws, string email) => ws.Clients.Single(c => c.Email == email);

    [Fact]
    public async Task Customers_are_listed_with_their_count_search_narrows_and_show_inactive_adds_the_inactive()
    {
        // No company is selected, so only the customer list is loaded.
        var (page, _, _) = await OpenPageAsync();
        Assert.Contains(page.Customers, c => c.Name == "Acme Manufacturing");
        // Inactive customers are left out until ShowInactive is turned on.
        Assert.DoesNotContain(page.Customers, c => c.Name == "Delta Freight (closed)");
        // CustomerCount must track the filtered list it sits above.
        Assert.Equal(page.Customers.Count, page.CustomerCount);

        // The lowercase term matches "Blue River Clinic", and Single proves nothing else in the
        // seed matches it.
        page.SearchText = "river";
        Assert.Equal("Blue River Clinic", Assert.Single(page.Customers).Name);

        // Search is cleared first so it cannot hide the inactive row that ShowInactive should add.
        page.SearchText = "";
        page.ShowInactive = true;
        Assert.Contains(page.Customers, c => c.Name == "Delta Freight (closed)" && !c.IsActive);
    }

    [Fact]
    public async Task Add_customer_is_saved_and_listed_and_an_empty_name_is_refused()
    {
        var (page, api, auth) = await OpenPageAsync();
        var dialog = new AddCustomerDialogViewModel(api, auth);
        PortalCustomer? created = null;
        dialog.Saved += (_, c) => created = c;
        // With no company name set, saving must set the error and leave Saved unraised, so created
        // stays null.
        dialog.Reset();

        await dialog.SaveCommand.ExecuteAsync(null);
        Assert.Null(created);
        Assert.Equal("A company name is required.", dialog.ErrorMessage);

        dialog.CompanyName = "Nimbus Labs";
        dialog.City = "Normal";
        await dialog.SaveCommand.ExecuteAsync(null);
        // created was set by the Saved handler during the second save; passing it to the page
        // makes the page select the new customer.
        await page.OnCustomerAdded(created!);

        Assert.Equal("Nimbus Labs", page.SelectedCustomer!.Name);
        Assert.Contains(page.Customers, c => c.Name == "Nimbus Labs" && c.City == "Normal" && c.IsActive);
    }

    [Fact]
    public async Task Edit_customer_saves_phone_and_address_shows_success_and_the_list_shows_the_change()
    {
        var (page, api, _) = await OpenPageAsync("Cedar Books");
        var dialog = new EditCustomerDialogViewModel(api);
        // Load fills the dialog's fields from the selected row before the two fields are changed.
        dialog.Load(page.SelectedCustomer!);

        dialog.Phone = "555-0499";
        dialog.Street = "9 Elm Street";
        await dialog.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Customer saved.", dialog.SuccessMessage);
        // After the page reloads, Assert.Same checks that the selection points at the new row
        // object and not at the row from before the reload.
        await page.OnCustomerEdited();

        var row = page.Customers.Single(c => c.Name == "Cedar Books");
        Assert.Equal(("555-0499", "9 Elm Street"), (row.Phone, row.Address));
        Assert.Same(row, page.SelectedCustomer);
    }

    [Fact]
    public async Task Selecting_a_customer_shows_its_open_tasks_and_clients()
    {
        var (page, _, _) = await OpenPageAsync("Acme Manufacturing");
        Assert.Equal(2, page.OpenTaskCount);
        // Sequence equality is ordered, so this also pins the order of the top tasks and of the
        // clients.
        Assert.Equal(new[] { "Draft home page layout", "Collect product photos" }, page.TopTasks.Select(t => t.Title));
        Assert.Equal(new[] { "Jordan Reyes", "Priya Shah" }, page.Workspace.Clients.Select(c => c.Name));
    }

    [Fact]
    public async Task Clients_workspace_adds_deactivates_reactivates_resends_toggles_all_tickets_and_removes()
    {
        var (page, api, auth) = await OpenPageAsync("Blue River Clinic");
        var ws = page.Workspace;
        var confirms = new List<string>();
        // Replaces the confirm prompt with one that records each title and always agrees, so the
        // commands run without any UI.
        ws.ConfirmAsync = (title, _, _) => { confirms.Add(title); return Task.FromResult(true); };

        var dialog = new AddClientDialogViewModel(api, auth);
        PortalClient? created = null;
        dialog.Saved += (_, c) => created = c;
        // Reset takes the company the new client will belong to, here the selected customer's id.
        dialog.Reset(ws.CurrentCompanyId);
        dialog.FirstName = "Casey";
        await dialog.SaveCommand.ExecuteAsync(null);
        Assert.Equal("An email address is required to send the invite.", dialog.ErrorMessage);
        dialog.Email = "casey@blueriver.example";
        await dialog.SaveCommand.ExecuteAsync(null);
        // The workspace is told about the new client in the same way the page is told about a new
        // customer; a count of 2 includes Casey.
        await ws.OnClientAdded(created!);
        Assert.True(Client(ws, "casey@blueriver.example").IsActive);
        Assert.Equal(2, ws.ClientCount);

        // Toggling an active client deactivates it, so it drops out of the default active-only
        // list.
        await ws.RequestToggleActiveCommand.ExecuteAsync(Client(ws, "casey@blueriver.example"));
        Assert.DoesNotContain(ws.Clients, c => c.Email == "casey@blueriver.example");
        // ShowInactive must be on for Client() to find the deactivated row.
        ws.ShowInactive = true;
        Assert.False(Client(ws, "casey@blueriver.example").IsActive);
        await ws.RequestToggleActiveCommand.ExecuteAsync(Client(ws, "casey@blueriver.example"));
        Assert.True(Client(ws, "casey@blueriver.example").IsActive);

        // A resend both sets the Info text and leaves an invite row for that email in the store.
        await ws.ResendInviteCommand.ExecuteAsync(Client(ws, "casey@blueriver.example"));
        Assert.Equal("Invite re-sent to casey@blueriver.example.", ws.Info);
        Assert.NotNull(_portal.Store["client_invites"].FindBy("email", "casey@blueriver.example"));

        await ws.SetAllTicketsCommand.ExecuteAsync(Client(ws, "casey@blueriver.example"));
        // The refresh reloads from the server, so the AllTickets check reads what was stored, not
        // a local flag.
        await ws.RefreshCommand.ExecuteAsync(null);
        Assert.True(Client(ws, "casey@blueriver.example").AllTickets);

        await ws.RequestRemoveCommand.ExecuteAsync(Client(ws, "casey@blueriver.example"));
        Assert.DoesNotContain(ws.Clients, c => c.Email == "casey@blueriver.example");
        // After removal the client is gone from the workspace list, yet a row with that email is
        // still in the store's clients table.
        Assert.NotNull(_portal.Store["clients"].FindBy("strEmail", "casey@blueriver.example"));
        // The ordered titles show that the two toggles and the remove each asked once, and that
        // resend and all-tickets asked nothing.
        Assert.Equal(new[] { "Deactivate client", "Activate client", "Remove client" }, confirms);
    }

    [Fact]
    public async Task Declined_confirms_change_nothing()
    {
        var (page, _, _) = await OpenPageAsync("Acme Manufacturing");
        var ws = page.Workspace;
        // Every confirm is declined, so both commands should stop before reaching the server.
        ws.ConfirmAsync = (_, _, _) => Task.FromResult(false);

        await ws.RequestToggleActiveCommand.ExecuteAsync(Client(ws, "jordan@acme.example"));
        await ws.RequestRemoveCommand.ExecuteAsync(Client(ws, "jordan@acme.example"));

        var stored = _portal.Store["clients"].FindBy("strEmail", "jordan@acme.example");
        // The stored row keeps its active flag and its company id of 1.
        Assert.Equal((true, 1), (stored.GetBool("bitActive"), stored.GetInt("intCompanyID")));
        Assert.True(Client(ws, "jordan@acme.example").IsActive);
    }

    [Fact]
    public async Task A_failed_client_add_shows_its_error_and_closes_nothing()
    {
        var (api, auth) = await _portal.SignInAsync();
        var dialog = new AddClientDialogViewModel(api, auth);
        var saved = false;
        dialog.Saved += (_, _) => saved = true;
        // The assertions below expect the add to fail for this company id.
        dialog.Reset(9999);
        dialog.Email = "nobody@nowhere.example";

        await dialog.SaveCommand.ExecuteAsync(null);
        // On failure Saved is not raised, so anything closing the dialog on Saved leaves it open
        // with the error shown.
        Assert.False(saved);
        Assert.Equal("Couldn't add the client. Check the email address and try again.", dialog.ErrorMessage);
    }
}
