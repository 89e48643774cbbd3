/*
 * Drives the task list, new-task form, task editor and dashboard view models against the fixture's
 * portal, plus one window test on Avalonia's headless platform. Page builds a TasksPageViewModel
 * whose settings and response cache live in a per-test temporary folder. Until polls for results
 * that view models load in the background after Load or InitializeAsync. Several tests add, edit
 * or delete tasks on the shared portal data. Assertions therefore compare against counts read back
 * from the api where other tests could change them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Views;

namespace RenraTor.Desktop.Tests;

public sealed class TasksPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;
    /// <summary>
    /// This is a new folder per test instance. The offline test relies on two pages built within
    /// one test sharing this folder's cache.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), $"renrator-tasks-{Guid.NewGuid():N}");

    public TasksPageTests(PortalFixture portal) => _portal = portal;

    private TasksPageViewModel Page(IPortalApi api, AuthState auth, bool hybrid = false)
    {
        // Passing hybrid sets EnableOfflineHybridMode, which the offline test shows lets the page
        // fall back to cached rows when the portal cannot be reached.
        var settings = new AppSettings(Path.Combine(_folder, "settings.json")) { EnableOfflineHybridMode = hybrid };
        var cache = new ResponseCache(Path.Combine(_folder, "cache"));
        return new TasksPageViewModel(api, auth, new HybridDataService(cache, settings), cache, settings);
    }

    /// <summary>Waits for a view model's background load to show its result.</summary>
    private static async Task Until(Func<bool> done)
    {
        // Polls at most 200 times at 25 ms, about five seconds. It then asserts once more, so a
        // timeout fails rather than hangs.
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    private static async Task<EditTaskViewModel> EditorAsync(PortalApiClient api, AuthState auth, long taskId)
    {
        var vm = new EditTaskViewModel(api, auth);
        // Load fetches account users in the background. Waiting until AccountUsers is non-empty
        // means the editor is ready for assignee and save tests.
        vm.Load(await api.GetTaskAsync(taskId), isTicket: false);
        await Until(() => vm.AccountUsers.Count > 0);
        return vm;
    }

    [Fact]
    public async Task Tasks_page_lists_the_account_tasks_and_search_and_status_narrow_them()
    {
        var (api, auth) = await _portal.SignInAsync();
        var page = Page(api, auth);
        await page.OnNavigatedToAsync(CancellationToken.None);
        // The expected value is the count the api returns for account 1, not a fixed number,
        // because other tests add and delete tasks.
        Assert.Equal((await api.GetAccountTasksAsync(1)).Count, page.TotalCount);

        // Search and status filtering apply as soon as the property changes; nothing is awaited
        // before the counts are read.
        page.SearchText = "clinic";
        Assert.Equal(2, page.FilteredCount);
        page.SelectedStatus = "completed";
        Assert.Equal("Train front-desk staff", Assert.Single(page.Tasks).Title);
    }

    [Fact]
    public async Task New_task_is_created_with_project_service_and_staff_and_appears_in_the_list()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new NewTaskViewModel(api, auth);
        await vm.InitializeAsync(isTicket: false);
        // Create stays disabled until a title is entered.
        Assert.False(vm.CreateCommand.CanExecute(null));

        PortalTask? created = null;
        vm.Created += (_, t) => created = t;
        vm.TaskTitle = "Write launch checklist";
        // Staff are chosen by ticking IsSelected on the picker rows, which makes user 2 the only
        // staff assignee.
        vm.Staff.First(s => s.User.UserId == 2).IsSelected = true;
        await vm.CreateCommand.ExecuteAsync(null);

        // The test never picks a project, yet the created task carries one, so the form fills it
        // in itself.
        Assert.Equal("Website Refresh", created!.ProjectName);
        Assert.Equal(2, Assert.Single(created.StaffAssignees).UserId);
        var page = Page(api, auth);
        // ApplyUpdate shows the created task at once. RefreshAfterWriteAsync then reloads, and the
        // task must still be there.
        page.ApplyUpdate(created);
        await page.RefreshAfterWriteAsync();
        Assert.Contains(page.Tasks, t => t.TaskId == created.TaskId);
    }

    [Fact]
    public async Task New_task_over_a_broken_connection_stays_open_with_a_message()
    {
        var (signedIn, auth) = await _portal.SignInAsync();
        // Only requests to /task/add fail as unreachable, so InitializeAsync loads normally and
        // only the create call breaks.
        var api = _portal.HookedClient(signedIn, r => r.RequestUri!.AbsolutePath.EndsWith("/task/add") ? PortalFixture.Unreachable() : Task.CompletedTask);
        var vm = new NewTaskViewModel(api, auth);
        await vm.InitializeAsync(isTicket: false);
        var created = false;
        vm.Created += (_, _) => created = true;
        vm.TaskTitle = "Lost on the way";
        await vm.CreateCommand.ExecuteAsync(null);

        Assert.Equal("Couldn't create the task. Check your connection and try again.", vm.ErrorMessage);
        Assert.False(created);
        // After the failure the command is usable again, so the user can retry.
        Assert.True(vm.CreateCommand.CanExecute(null));
    }

    [Fact]
    public async Task Editor_saves_title_status_and_description_and_a_reopen_shows_them()
    {
        var (api, auth) = await _portal.SignInAsync();
        // Task 2 is reopened from the portal after saving, which proves the values reached the
        // server and not just the view model.
        var vm = await EditorAsync(api, auth, 2);
        PortalTask? saved = null;
        vm.Saved += (_, t) => saved = t;

        vm.TaskTitle = "Collect product photos (all lines)";
        vm.SelectedStatus = "inreview";
        vm.Description = "Every product line.";
        await vm.SaveCommand.ExecuteAsync(null);

        var page = Page(api, auth);
        // This page was never navigated to, so after ApplyUpdate the saved task is its only row.
        page.ApplyUpdate(saved!);
        Assert.Equal("Collect product photos (all lines)", Assert.Single(page.Tasks).Title);
        var reopened = await EditorAsync(api, auth, 2);
        Assert.Equal("inreview", reopened.SelectedStatus);
        Assert.Equal("Every product line.", reopened.Description);
    }

    [AvaloniaFact]
    public async Task Editor_window_scrolls_down_to_the_comment_box_under_many_comments()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new EditTaskViewModel(api, auth);
        // Task 3 is shown in a real window. Four comments are then posted so the comment box is
        // pushed below the visible area.
        var window = new EditTaskWindow(vm, await api.GetTaskAsync(3), isTicket: false);
        window.Show();
        for (var i = 1; i <= 4; i++)
        {
            vm.NewCommentText = $"Comment {i}";
            await vm.PostCommentCommand.ExecuteAsync(null);
        }
        await Until(() => vm.Comments.Count >= 4);

        // The body scroll viewer is found as the one whose content is a Grid, and the Post button
        // is found by its text.
        var body = window.GetVisualDescendants().OfType<ScrollViewer>().First(v => v.Content is Grid);
        var post = window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Post"));
        // Layout runs before scrolling so the extent is known, and again afterwards so the
        // button's position reflects the new offset.
        window.UpdateLayout();
        body.ScrollToEnd();
        window.UpdateLayout();
        // The bottom edge of the Post button, mapped into the scroll viewer's coordinates, must
        // lie within the viewport height.
        Assert.True(post.TranslatePoint(new Point(0, post.Bounds.Height), body)!.Value.Y <= body.Viewport.Height);
        window.Close();
    }

    [Fact]
    public async Task Editor_comments_assignees_and_files_change_on_the_portal()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = await EditorAsync(api, auth, 1);

        vm.NewCommentText = "First draft is up.";
        await vm.PostCommentCommand.ExecuteAsync(null);
        var mine = vm.Comments.Single(c => c.IsMine);
        // Editing puts this comment back into the box, so the next post replaces it instead of
        // adding a second one. The Single call below depends on that.
        vm.EditCommentCommand.Execute(mine);
        vm.NewCommentText = "Second draft is up.";
        await vm.PostCommentCommand.ExecuteAsync(null);
        Assert.Contains(await api.GetTaskCommentsAsync(1), c => c.CommentText == "Second draft is up.");
        await vm.DeleteCommentCommand.ExecuteAsync(vm.Comments.Single(c => c.IsMine));
        Assert.DoesNotContain(await api.GetTaskCommentsAsync(1), c => c.UserId == 1);

        vm.SelectedStaffToAdd = vm.AccountUsers.First(u => u.UserId == 2);
        await vm.AddStaffAssigneeCommand.ExecuteAsync(null);
        vm.SelectedClientToAdd = vm.Clients.First(c => c.ClientId == 2);
        await vm.AddClientAssigneeCommand.ExecuteAsync(null);
        // Staff user 2 is added and then removed, while client 2 stays. Reloading the task from
        // the api checks the portal rather than the view model.
        await vm.RemoveStaffAssigneeCommand.ExecuteAsync(vm.StaffAssignees.First(a => a.UserId == 2));
        var task = await api.GetTaskAsync(1);
        Assert.DoesNotContain(task.StaffAssignees, a => a.UserId == 2);
        Assert.Contains(task.ClientAssignees, a => a.ClientId == 2);

        // The bytes include 0 and values above 127, so any text conversion on upload or download
        // would break the round trip.
        var bytes = new byte[] { 0, 1, 2, 250, 255, 7 };
        var path = Path.Combine(Directory.CreateDirectory(_folder).FullName, "spec.bin");
        await File.WriteAllBytesAsync(path, bytes);
        var download = new MemoryStream();
        // The file pickers are replaced by delegates. Upload reads the temporary file, and
        // download writes into a MemoryStream the test reads back.
        vm.PickUploadFileAsync = _ => Task.FromResult<string?>(path);
        vm.PickSaveStreamAsync = (_, _) => Task.FromResult<Stream?>(download);
        await vm.AttachFileCommand.ExecuteAsync(null);
        var file = Assert.Single(vm.Attachments);
        await vm.DownloadAttachmentCommand.ExecuteAsync(file);
        Assert.Equal(bytes, download.ToArray());
        await vm.DeleteAttachmentCommand.ExecuteAsync(file);
        Assert.Empty(await api.GetTaskFilesAsync(1));
        Assert.Null(vm.ErrorMessage);
    }

    [Fact]
    public async Task Delete_needs_the_confirmation_and_the_task_leaves_the_list()
    {
        var (api, auth) = await _portal.SignInAsync();
        // A throwaway task is created so that deleting it leaves the seeded tasks other tests rely
        // on.
        var added = await api.AddTaskAsync(new NewTaskRequest { Task = "Throwaway", AccountId = 1, GroupId = 1 });
        var vm = await EditorAsync(api, auth, added.TaskId);
        var deleted = false;
        vm.Deleted += (_, _) => deleted = true;

        // A declined confirmation must cancel the delete, so no Deleted event is raised.
        vm.ConfirmAsync = (_, _) => Task.FromResult(false);
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.False(deleted);
        vm.ConfirmAsync = (_, _) => Task.FromResult(true);
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.True(deleted);

        var page = Page(api, auth);
        await page.OnNavigatedToAsync(CancellationToken.None);
        Assert.DoesNotContain(page.Tasks, t => t.TaskId == added.TaskId);
    }

    [Fact]
    public async Task Dashboard_figures_and_focus_columns_come_from_the_account_and_a_card_opens_the_editor()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new DashboardPageViewModel(api, auth, TimeProvider.System);
        await vm.OnNavigatedToAsync(CancellationToken.None);

        // Pending tasks are read from the api because other tests change them. Active projects and
        // team size are compared with fixed numbers.
        Assert.Equal((await api.GetMyPendingTasksAsync(1, 1)).Count, vm.PendingTasksCount);
        Assert.Equal(3, vm.ActiveProjectsCount);
        Assert.Equal(2, vm.TeamSize);
        var card = vm.Columns.Single(c => c.Title == "In progress").Tasks.Single(t => t.TaskId == 1);
        PortalTask? opened = null;
        vm.EditRequested += (_, t) => opened = t;
        // EditRequested passes on the very card instance that was executed, not a copy.
        vm.EditTaskCommand.Execute(card);
        Assert.Same(card, opened);
    }

    [Fact]
    public async Task Offline_the_page_shows_the_cached_rows_and_new_task_is_refused_until_the_Portal_answers()
    {
        var (api, auth) = await _portal.SignInAsync();
        // This first, online load in hybrid mode fills the test folder's cache.
        await Page(api, auth, hybrid: true).OnNavigatedToAsync(CancellationToken.None);

        // Port 1 on the loopback address refuses the connection, so every call fails quickly.
        var unreachable = new PortalApiClient(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:1/") });
        try
        {
            var page = Page(unreachable, auth, hybrid: true);
            await page.OnNavigatedToAsync(CancellationToken.None);
            // The offline page shows the cached row count and sets the static NetworkStatus to
            // offline.
            Assert.Equal((await api.GetAccountTasksAsync(1)).Count, page.TotalCount);
            Assert.False(NetworkStatus.IsOnline);

            var newTask = new NewTaskViewModel(unreachable, auth) { TaskTitle = "Offline" };
            await newTask.InitializeAsync(isTicket: false);
            Assert.True(newTask.IsOffline);
            // The new-task form sees it is offline and keeps Create disabled even though a title
            // is set.
            Assert.False(newTask.CreateCommand.CanExecute(null));

            // A refusal (401 without a session) is still an answer: back online, with the load error.
            var refused = Page(_portal.NewClient(), auth, hybrid: true);
            await refused.OnNavigatedToAsync(CancellationToken.None);
            Assert.True(NetworkStatus.IsOnline);
            Assert.Equal("Couldn't load tasks.", refused.ErrorMessage);
        }
        finally
        {
            // NetworkStatus is static and shared by every test, so it is reset even when an
            // assertion fails.
            NetworkStatus.ReportPortalReachable(true);
        }
    }

    [Fact]
    public void Filter_matches_status_any_case_searches_four_fields_and_keeps_the_top_500()
    {
        var page = Page(_portal.NewClient(), new AuthState());
        // These are 501 low-priority tasks whose LastLogDate is i days after the epoch, so a
        // higher id means newer activity.
        for (var i = 1; i <= 501; i++)
            page.ApplyUpdate(new PortalTask { TaskId = i, Task = $"Task {i}", Status = "new", Priority = "low", LastLogDate = DateTimeOffset.UnixEpoch.AddDays(i) });
        page.ApplyUpdate(new PortalTask { TaskId = 900, Task = "Pinned", Status = "onhold", Priority = "low", Pinned = true });
        // Each of the next four tasks contains "needle" in a different field: description, group
        // name, creator, then title.
        page.ApplyUpdate(new PortalTask { TaskId = 901, Task = "Urgent", Status = "new", Priority = "urgent", Description = "needle" });
        page.ApplyUpdate(new PortalTask { TaskId = 902, Task = "Grouped", Status = "new", GroupName = "Needle project" });
        page.ApplyUpdate(new PortalTask { TaskId = 903, Task = "By", Status = "new", Creator = "Ann Needle" });
        page.ApplyUpdate(new PortalTask { TaskId = 904, Task = "Needle work", Status = "new" });

        // 506 match; the lowest ranked (no priority, then the oldest activity) fall beyond 500.
        Assert.Equal(500, page.FilteredCount);
        // The pinned task comes first, then urgent, then the newest low-priority rows (501, 500).
        // The six that drop out are the three with no priority (902, 903, 904) and the three
        // oldest (1, 2, 3), so the last row kept is 4.
        Assert.Equal([900, 901, 501, 500], page.Tasks.Take(4).Select(t => t.TaskId));
        Assert.Equal(4, page.Tasks[^1].TaskId);

        // Status matches regardless of case.
        page.SelectedStatus = "ONHOLD";
        Assert.Equal(900, Assert.Single(page.Tasks).TaskId);
        page.SelectedStatus = "all";
        // The search text is trimmed and matched without case, so exactly the four needle tasks
        // match.
        page.SearchText = "  needle ";
        Assert.Equal([901, 902, 903, 904], page.Tasks.Select(t => t.TaskId));
    }

    [Fact]
    public void ApplyUpdate_replaces_or_adds_by_id_and_ApplyDelete_removes()
    {
        var page = Page(_portal.NewClient(), new AuthState());
        page.ApplyUpdate(new PortalTask { TaskId = 1, Task = "Old", Status = "new" });
        // A second update with the same id replaces the first rather than adding a row, so two
        // distinct ids give TotalCount 2.
        page.ApplyUpdate(new PortalTask { TaskId = 1, Task = "New", Status = "new" });
        page.ApplyUpdate(new PortalTask { TaskId = 2, Task = "Other", Status = "new" });
        Assert.Equal(2, page.TotalCount);
        Assert.Contains(page.Tasks, t => t.Title == "New");

        page.ApplyDelete(1);
        Assert.Equal(2, Assert.Single(page.Tasks).TaskId);
    }

    [Fact]
    public async Task Editor_failed_save_or_delete_stays_open_with_a_message_and_an_empty_title_cannot_be_saved()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new EditTaskViewModel(api, auth) { ConfirmAsync = (_, _) => Task.FromResult(true) };
        var closed = false;
        vm.Saved += (_, _) => closed = true;
        vm.Deleted += (_, _) => closed = true;
        // Task 9999 is not on the portal, so the background load fails and sets ErrorMessage.
        // Waiting for it keeps that error from overwriting the ones asserted below.
        vm.Load(new PortalTask { TaskId = 9999, Task = "Gone", Status = "new" }, isTicket: false);
        await Until(() => vm.ErrorMessage is not null);

        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Couldn't save the task. Check your connection and try again.", vm.ErrorMessage);
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.Equal("Couldn't delete the task.", vm.ErrorMessage);
        Assert.False(closed);

        // A title of only spaces counts as empty.
        vm.TaskTitle = "  ";
        Assert.False(vm.SaveCommand.CanExecute(null));
    }
}
