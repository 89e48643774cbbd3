/*
 * Drives ProjectsPageViewModel and EditProjectDialogViewModel against the fixture's in-process
 * portal, signing in as the seeded admin in each test and reading or seeding rows straight through
 * the fixture's store to check what a save wrote. OpenPageAsync builds and loads the page before a
 * test touches it, and Dialog stands in for the window the page would open, so a test scripts the
 * dialog through the page's ShowProjectDialogAsync hook. The store lives for the whole class, so
 * tests that rename or delete rows first add their own with AddProject, and the offline test
 * restores NetworkStatus in a finally block.
 */
using System.Text.Json.Nodes;
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

/// <summary>The offline test switches NetworkStatus for the whole process, so this class runs alone.</summary>
[CollectionDefinition(nameof(ProjectsPageTests), DisableParallelization = true)]
public sealed class ProjectsPageCollection;

/// <summary>
/// Joins the collection defined above, whose DisableParallelization keeps these tests from running
/// beside other collections while the offline test changes the process-wide status.
/// </summary>
[Collection(nameof(ProjectsPageTests))]
public sealed class ProjectsPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public ProjectsPageTests(PortalFixture portal) => _portal = portal;

    private async Task<(ProjectsPageViewModel Page, PortalApiClient Api, AuthState Auth)> OpenPageAsync(
        Action<LoginToken>? asUser = null, Func<HttpRequestMessage, Task>? before = null)
    {
        // A full two-step sign-in, so the page starts with a real session token and the seeded
        // user in AuthState.
        var (api, auth) = await _portal.SignInAsync();
        // HookedClient copies the session token, so the wrapped client is still signed in while
        // every request first runs the test's hook.
        if (before is not null) api = _portal.HookedClient(api, before);
        // Changes the signed-in user before the page is built, so the page sees, for example,
        // account 99 or a plain User role as if the portal had sent them.
        asUser?.Invoke(auth.User!);
        // A fresh temp folder gives each page its own empty response cache and settings file.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var page = new ProjectsPageViewModel(api, auth,
            new HybridDataService(new ResponseCache(folder), new AppSettings(Path.Combine(folder, "settings.json"))));
        // Loads the project list, so tests can read Projects and the count label right away.
        await page.OnNavigatedToAsync(default);
        return (page, api, auth);
    }

    /// <summary>A project of account 1 that only the calling test uses.</summary>
    private int AddProject(string name) => (int)_portal.Store["projects"].Add(new JsonObject
    {
        ["strGroupName"] = name, ["intCompanyId"] = 1, ["strCompany"] = "Acme Manufacturing", ["platform_account_id"] = 1,
        ["status"] = "inprogress", ["budget"] = 2500, ["billable"] = false, ["approved_minutes"] = 720,
    }).GetLong("intGroupId")!.Value;

    /// <summary>
    /// Single throws if the project is missing or listed twice, so a test fails at once when the
    /// list hides the project it needs.
    /// </summary>
    private static PortalProject Named(ProjectsPageViewModel page, string name) => page.Projects.Single(p => p.StrGroupName == name);

    /// <summary>Stands in for EditProjectWindow: loads when opened, lets the test act, returns the close result.</summary>
    private static Func<EditProjectDialogViewModel, Task<bool>> Dialog(Func<EditProjectDialogViewModel, Task> act) => async d =>
    {
        var result = false;
        // Subscribed before LoadAsync and the test's actions, so a close raised at any point is
        // caught; with no close the result stays false.
        d.CloseRequested += (_, r) => result = r;
        await d.LoadAsync();
        await act(d);
        return result;
    };

    [Fact]
    public async Task List_shows_open_projects_with_a_count_and_search_and_open_only_narrow_it()
    {
        // The seeded closed project is hidden by default, and the label counts shown rows against
        // all rows.
        var (page, _, _) = await OpenPageAsync();
        Assert.DoesNotContain(page.Projects, p => p.StrGroupName == "Catalogue Reprint");
        Assert.Equal($"{page.Projects.Count} of {page.TotalCount} projects", page.ProjectCountLabel);

        // Finds a project whose name holds neither word, so search reaches past the project name.
        page.SearchText = "blue river";
        Assert.Equal("Clinic Onboarding", Assert.Single(page.Projects).StrGroupName);
        // This search matches only a closed project, so the list stays empty until open-only is
        // turned off.
        page.SearchText = "Cedar";
        Assert.Empty(page.Projects);
        page.ShowOpenProjectsOnly = false;
        Assert.Equal("Catalogue Reprint", Assert.Single(page.Projects).StrGroupName);
    }

    [Fact]
    public async Task Filter_hides_every_closed_spelling_keeps_blank_statuses_and_caps_the_list_at_400()
    {
        // All rows here belong to account 99, so the seeded account-1 projects do not count.
        var rows = _portal.Store["projects"];
        for (var i = 0; i < 450; i++) rows.Add(new JsonObject { ["strGroupName"] = $"P{i:000}", ["platform_account_id"] = 99, ["status"] = "new" });
        // Closed statuses that differ in case, surrounding spaces and spelling; each must still be
        // hidden.
        foreach (var s in new[] { "Complete", "COMPLETED", " cancelled ", "Canceled" })
            rows.Add(new JsonObject { ["strGroupName"] = "Closed " + s, ["platform_account_id"] = 99, ["status"] = s });
        // No status at all; the test expects such a row to count as open.
        rows.Add(new JsonObject { ["strGroupName"] = "Zeta", ["platform_account_id"] = 99 });

        var (page, _, _) = await OpenPageAsync(u => u.PlatformAccountId = 99);
        // 450 + 4 closed + 1 blank = 455 rows: only 400 are listed, while the total still counts
        // every row, closed ones included.
        Assert.Equal("400 of 455 projects", page.ProjectCountLabel);
        page.SearchText = "Closed";
        Assert.Empty(page.Projects);
        // The row without a status survives the open-only filter.
        page.SearchText = "Zeta";
        Assert.Single(page.Projects);
        page.ShowOpenProjectsOnly = false;
        page.SearchText = "Closed";
        // With open-only off, all four closed spellings match, still out of 455.
        Assert.Equal("4 of 455 projects", page.ProjectCountLabel);
    }

    [Fact]
    public async Task Opening_a_project_lists_its_tasks_open_only_hides_closed_ones_and_back_returns()
    {
        var (page, _, _) = await OpenPageAsync();
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Clinic Onboarding"));
        Assert.True(page.HasSelectedProject);
        // The project has two tasks and open-only shows just the open one.
        Assert.Equal("Import patient contact list", Assert.Single(page.Tasks).Title);
        page.ShowOpenTasksOnly = false;
        Assert.Equal(2, page.Tasks.Count);

        page.BackToListCommand.Execute(null);
        // The closed project only appears once open-only is off.
        page.ShowOpenProjectsOnly = false;
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Catalogue Reprint"));
        Assert.Single(page.Tasks);
        // Its single task is closed, so turning open-only on empties the list and the message
        // points at the toggle.
        page.ShowOpenTasksOnly = true;
        Assert.Empty(page.Tasks);
        Assert.Equal("No open tasks. Turn off \"Open only\" to see completed ones.", page.EmptyTasksMessage);

        page.BackToListCommand.Execute(null);
        // Going back clears both the selection and its tasks.
        Assert.False(page.HasSelectedProject);
        Assert.Empty(page.Tasks);
    }

    [Fact]
    public async Task New_project_is_saved_and_listed_and_a_blank_name_or_unknown_customer_is_refused()
    {
        var (page, _, _) = await OpenPageAsync();
        string? refused = null;
        page.ShowProjectDialogAsync = Dialog(async d =>
        {
            // A whitespace-only name keeps Save disabled before any request is made.
            d.Name = "  ";
            Assert.False(d.SaveCommand.CanExecute(null));
            d.Name = "Spring Mailer";
            // Company id 999 is not in the portal, so this save is refused and the portal's
            // message is kept for the assertion below.
            d.SelectedCustomer = new PortalCustomer { CompanyId = 999 };
            await d.SaveCommand.ExecuteAsync(null);
            refused = d.ErrorMessage;
            // A customer from the list the dialog loaded, so the second save goes through.
            d.SelectedCustomer = d.Customers.Single(c => c.Name == "Acme Manufacturing");
            await d.SaveCommand.ExecuteAsync(null);
        });

        // Runs the scripted dialog; afterwards the page reports the new project and lists it with
        // its customer.
        await page.NewProjectCommand.ExecuteAsync(null);
        Assert.Contains("No such customer.", refused);
        Assert.Equal("Created project Spring Mailer.", page.StatusMessage);
        Assert.Equal("Acme Manufacturing", Named(page, "Spring Mailer").StrCompany);
    }

    [Fact]
    public async Task Admin_edit_saves_name_status_date_budget_and_billable_and_the_list_and_detail_show_them()
    {
        // A project of its own, so renaming it leaves the seeded rows alone for other tests.
        var id = AddProject("Website Audit");
        var (page, _, _) = await OpenPageAsync();
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Website Audit"));
        page.ShowProjectDialogAsync = Dialog(async d =>
        {
            // approved_minutes 720 loads as 720 / 60 = 12 hours.
            Assert.Equal(12m, d.ApprovedHours);
            d.Name = "Website Audit 2";
            d.SelectedStatus = d.StatusOptions.Single(s => s.Value == "new");
            d.TargetDate = new DateTime(2026, 6, 30);
            (d.Budget, d.Billable, d.ApprovedHours) = (7500m, true, 1.25m);
            await d.SaveCommand.ExecuteAsync(null);
        });

        await page.EditProjectCommand.ExecuteAsync(null);
        Assert.Equal("Project updated.", page.StatusMessage);
        // The open project's detail and the list both show the new name and status.
        Assert.Equal(("Website Audit 2", "new"), (page.SelectedProject!.StrGroupName, page.SelectedProject.Status));
        Assert.Equal("Jun 30, 2026", page.SelectedProjectTargetDisplay);
        Assert.Contains(page.Projects, p => p.StrGroupName == "Website Audit 2");
        var row = _portal.Store["projects"].Find(id)!;
        // The 1.25 hours entered are stored as 1.25 × 60 = 75 minutes.
        Assert.Equal((7500m, true, 75m), (row.GetDecimal("budget"), row.GetBool("billable"), row.GetDecimal("approved_minutes")));

        page.ShowProjectDialogAsync = Dialog(async d =>
        {
            // The reopened dialog shows the stored date, proving the first save wrote it.
            Assert.Equal(new DateTime(2026, 6, 30), d.TargetDate);
            d.TargetDate = null;
            await d.SaveCommand.ExecuteAsync(null);
        });
        await page.EditProjectCommand.ExecuteAsync(null);
        // Clearing the date writes null to the row and the detail shows a dash.
        Assert.Equal("—", page.SelectedProjectTargetDisplay);
        Assert.Null(_portal.Store["projects"].Find(id)!.GetString("target_date"));
    }

    [Fact]
    public async Task A_non_admin_save_keeps_the_budget_fields_and_a_refused_update_shows_the_portal_message()
    {
        var id = AddProject("Kiosk Signs");
        // A plain User role, so the dialog hides the admin-only fields.
        var (page, api, auth) = await OpenPageAsync(u => u.Role = "User");
        var dialog = new EditProjectDialogViewModel(api, auth, Named(page, "Kiosk Signs"));
        await dialog.LoadAsync();
        Assert.False(dialog.ShowAdminFields);
        (dialog.Name, dialog.Budget, dialog.Billable, dialog.ApprovedHours) = ("Kiosk Signage", 1m, true, 1m);
        await dialog.SaveCommand.ExecuteAsync(null);
        var row = _portal.Store["projects"].Find(id)!;
        // Only the name is saved; the budget fields keep the values AddProject stored.
        Assert.Equal(("Kiosk Signage", 2500m, false, 720m),
            (row.GetString("strGroupName"), row.GetDecimal("budget"), row.GetBool("billable"), row.GetDecimal("approved_minutes")));

        // Deleting the row makes the next save fail at the portal.
        _portal.Store["projects"].Remove(id);
        var closed = false;
        dialog.CloseRequested += (_, _) => closed = true;
        await dialog.SaveCommand.ExecuteAsync(null);
        // A refused save keeps the dialog open and puts the portal's message after a fixed prefix.
        Assert.False(closed);
        Assert.Equal("Couldn't save the project. No such project.", dialog.ErrorMessage);
    }

    [Fact]
    public async Task Dialog_adds_and_removes_a_member_and_both_member_lists_follow()
    {
        var (page, api, auth) = await OpenPageAsync();
        var dialog = new EditProjectDialogViewModel(api, auth, Named(page, "Website Refresh"));
        await dialog.LoadAsync();
        // The project starts with one staff member.
        Assert.Equal("Alex Admin", Assert.Single(dialog.Staff).DisplayName);

        dialog.SelectedMember = dialog.AvailableMembers.Single(u => u.FullName == "Sam Staff");
        await dialog.AddMemberCommand.ExecuteAsync(null);
        Assert.Equal(["Alex Admin", "Sam Staff"], dialog.Staff.Select(s => s.FullName));
        // The only candidate was added, so the two lists stay complements of each other.
        Assert.Empty(dialog.AvailableMembers);

        // Removing the first staff member moves that person back to the available list.
        await dialog.RemoveMemberCommand.ExecuteAsync(dialog.Staff[0]);
        Assert.Equal("Removed Alex Admin.", dialog.StatusMessage);
        Assert.Equal("Sam Staff", Assert.Single(dialog.Staff).FullName);
        Assert.Equal("Alex Admin", Assert.Single(dialog.AvailableMembers).FullName);
    }

    [Fact]
    public async Task A_broken_connection_while_adding_or_removing_a_member_shows_the_error()
    {
        // Fails any request whose path contains "/member" as an unreachable portal would, while
        // loading the page and dialog still works.
        var (page, api, auth) = await OpenPageAsync(before: r =>
            r.RequestUri!.AbsolutePath.Contains("/member") ? PortalFixture.Unreachable() : Task.CompletedTask);
        var dialog = new EditProjectDialogViewModel(api, auth, Named(page, "Website Refresh"));
        await dialog.LoadAsync();

        dialog.SelectedMember = dialog.AvailableMembers[0];
        await dialog.AddMemberCommand.ExecuteAsync(null);
        // The exception's own message becomes the dialog's error.
        Assert.Equal("Connection refused", dialog.ErrorMessage);
        // Cleared so the next assertion proves the remove set the error anew.
        dialog.ErrorMessage = null;
        await dialog.RemoveMemberCommand.ExecuteAsync(dialog.Staff[0]);
        Assert.Equal("Connection refused", dialog.ErrorMessage);
        // A failed call still ends the busy state.
        Assert.False(dialog.IsBusy);
    }

    [Fact]
    public async Task A_late_task_answer_for_a_project_left_does_not_show_under_the_next_one()
    {
        // Null at first, so opening the first project is not held.
        string? held = null;
        var answer = new TaskCompletionSource();
        var (page, _, _) = await OpenPageAsync(before: r => r.RequestUri!.AbsolutePath == held ? answer.Task : Task.CompletedTask);
        var first = Named(page, "Website Refresh");
        await page.OpenProjectCommand.ExecuteAsync(first);

        // From here the first project's task request waits until answer is released.
        held = $"/api/portal/project/{first.IntGroupId}/tasks";
        // Not awaited: the refresh stays blocked in the hook while the user moves on.
        var refresh = page.RefreshCommand.ExecuteAsync(null);
        page.BackToListCommand.Execute(null);
        // The second project's tasks use another path, so they load at once.
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Clinic Onboarding"));
        answer.SetResult();
        await refresh;
        // The late answer for the first project was dropped and the second project's single open
        // task remains.
        Assert.Equal("Import patient contact list", Assert.Single(page.Tasks).Title);
    }

    [Fact]
    public async Task A_project_task_saved_in_the_editor_shows_in_the_task_list()
    {
        var (page, api, auth) = await OpenPageAsync();
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Website Refresh"));
        PortalTask? requested = null;
        // EditTaskCommand raises EditRequested instead of opening a window itself, so the test
        // catches the task here.
        page.EditRequested += (_, t) => requested = t;
        page.EditTaskCommand.Execute(page.Tasks.Single(t => t.TaskId == 1));

        var editor = new EditTaskViewModel(api, auth);
        // Joins the editor's Saved event to the page, so a saved task flows back into its list.
        editor.Saved += (_, t) => page.ApplyTaskUpdate(t);
        editor.Load(requested!, isTicket: false);
        // Load is not awaited and fills AccountUsers in the background; waits up to 200 × 25 ms,
        // about 5 seconds, before saving.
        for (var i = 0; i < 200 && editor.AccountUsers.Count == 0; i++) await Task.Delay(25);
        editor.TaskTitle = "Draft home page layout v2";
        await editor.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Draft home page layout v2", page.Tasks.Single(t => t.TaskId == 1).Title);
    }

    [Fact]
    public async Task Offline_new_project_and_edit_are_refused_with_the_offline_message()
    {
        var (page, _, _) = await OpenPageAsync();
        await page.OpenProjectCommand.ExecuteAsync(Named(page, "Website Refresh"));
        // A dialog that throws, so the exact offline message shows the command refused before
        // opening any dialog.
        page.ShowProjectDialogAsync = _ => throw new InvalidOperationException("no dialog offline");
        // Marks the portal unreachable for the whole process.
        NetworkStatus.ReportPortalReachable(false);
        try
        {
            await page.NewProjectCommand.ExecuteAsync(null);
            Assert.Equal("You're offline. Reconnect to save changes — cached data is read-only.", page.ErrorMessage);
            page.ErrorMessage = null;
            await page.EditProjectCommand.ExecuteAsync(null);
            Assert.StartsWith("You're offline.", page.ErrorMessage);
        }
        finally
        {
            // Restored in finally, so later tests see the portal reachable even if an assertion
            // failed.
            NetworkStatus.ReportPortalReachable(true);
        }
    }
}
