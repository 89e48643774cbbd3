using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Tests;

public sealed class TasksPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public TasksPageTests(PortalFixture portal) => _portal = portal;

    /// <summary>Waits for a view model's background load to show its result.</summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    private static async Task<EditTaskViewModel> OpenEditorAsync(PortalApiClient api, AuthState auth, long taskId)
    {
        var vm = new EditTaskViewModel(api, auth);
        vm.Load(await api.GetTaskAsync(taskId), isTicket: false);
        await Until(() => vm.AccountUsers.Count > 0);
        return vm;
    }

    [Fact]
    public async Task Editor_saves_title_status_and_description_and_a_reopen_shows_them()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = await OpenEditorAsync(api, auth, 2);
        PortalTask? saved = null;
        vm.Saved += (_, t) => saved = t;

        vm.TaskTitle = "Collect product photos (all lines)";
        vm.SelectedStatus = "inreview";
        vm.Description = "Every product line.";
        await vm.SaveCommand.ExecuteAsync(null);

        Assert.Equal("Collect product photos (all lines)", saved!.Title);
        var reopened = await OpenEditorAsync(api, auth, 2);
        Assert.Equal("inreview", reopened.SelectedStatus);
        Assert.Equal("Every product line.", reopened.Description);
    }

    [Fact]
    public async Task Editor_failed_save_stays_open_with_a_message_and_an_empty_title_cannot_be_saved()
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new EditTaskViewModel(api, auth);
        var saved = false;
        vm.Saved += (_, _) => saved = true;
        vm.Load(new PortalTask { TaskId = 9999, Task = "Gone", Status = "new" }, isTicket: false);
        await Until(() => vm.ErrorMessage is not null);

        await vm.SaveCommand.ExecuteAsync(null);
        Assert.False(saved);
        Assert.Equal("Couldn't save the task. Check your connection and try again.", vm.ErrorMessage);

        vm.TaskTitle = "  ";
        Assert.False(vm.SaveCommand.CanExecute(null));
    }
}
