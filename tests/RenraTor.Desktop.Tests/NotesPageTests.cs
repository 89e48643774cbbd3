/*
 * Exercises the Notes page view model against the shared portal fixture, sending requests through
 * a Recorder handler that logs request bodies and can make chosen endpoints fail as unreachable.
 * OpenAsync signs in only to borrow the session token. It then builds its own PortalApiClient on
 * the recorder, so everything recorded is the page's own traffic. NewNoteAsync creates a note and
 * waits for its body and tags to load. Prompts, confirms and the history dialog are swapped for
 * delegates so commands run headless. The second class drives RichTextEditor in a headless
 * Avalonia window and checks the two-way HTML sync between the control and its web view.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using AvaloniaWebView;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Views.Controls;
using WebViewCore.Events;

namespace RenraTor.Desktop.Tests;

public sealed class NotesPageTests : IClassFixture<PortalFixture>
{
    private readonly PortalFixture _portal;

    public NotesPageTests(PortalFixture portal) => _portal = portal;

    /// <summary>Keeps the bodies the client sends, as "path body".</summary>
    private sealed class Recorder() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// Entries are added in send order, so Last() is the most recent request that had a body.
        /// </summary>
        public List<string> Sent { get; } = new();

        /// <summary>Requests to paths ending so fail as if the Portal could not be reached.</summary>
        public string? Unreachable { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Runs before recording or forwarding, so a request to the chosen path fails in
            // whatever way PortalFixture.Unreachable throws, and it is never logged.
            if (Unreachable is not null && request.RequestUri!.AbsolutePath.EndsWith(Unreachable)) await PortalFixture.Unreachable();
            // Requests without content, such as plain GETs, are not recorded.
            if (request.Content is not null)
                Sent.Add($"{request.RequestUri!.AbsolutePath} {await request.Content.ReadAsStringAsync(ct)}");
            return await base.SendAsync(request, ct);
        }
    }

    /// <summary>The Notes page as the shell opens it, signed in as the admin.</summary>
    private async Task<NotesPageViewModel> OpenAsync(Recorder? recorder = null)
    {
        // The signed-in client is not used directly; only its session token is copied onto the
        // recorder-backed client.
        var (signedIn, auth) = await _portal.SignInAsync();
        // The fixture's base URL lets the page's relative request paths resolve to the in-process
        // portal.
        var api = new PortalApiClient(new HttpClient(recorder ?? new Recorder()) { BaseAddress = new Uri(_portal.BaseUrl) })
        {
            SessionToken = signedIn.SessionToken,
        };
        var folder = Directory.CreateTempSubdirectory().FullName;
        var vm = new NotesPageViewModel(api, auth,
            new HybridDataService(new ResponseCache(folder), new AppSettings(Path.Combine(folder, "settings.json"))));
        await vm.OnNavigatedToAsync(CancellationToken.None);
        // Navigation starts the note and tag loads in the background; both flags must clear before
        // the page is returned.
        await Until(() => !vm.IsLoadingNote && !vm.IsLoadingTags);
        return vm;
    }

    private static async Task<NotesPageViewModel> NewNoteAsync(NotesPageViewModel vm)
    {
        await vm.NewNoteCommand.ExecuteAsync(null);
        await Until(() => !vm.IsLoadingNote && !vm.IsLoadingTags);   // the opened note's body and tags load in the background
        return vm;
    }

    private static async Task Until(Func<bool> done)
    {
        // Up to 500 polls, 10 ms apart, or about 5 seconds, with a final assert so a timeout fails
        // the test.
        for (var i = 0; i < 500 && !done(); i++) await Task.Delay(10);
        Assert.True(done());
    }

    [Fact]
    public async Task Opens_newest_first_with_previews_and_filters_by_notebook_and_search()
    {
        var vm = await OpenAsync();

        var dates = vm.Notes.Select(n => n.LastUpdate).ToList();
        // The dates are compared with their own descending sort, so equal timestamps still pass.
        Assert.Equal(dates.OrderByDescending(d => d), dates);
        Assert.Equal("They want the portal live before March. Send the onboarding checklist.",
            vm.Notes.Single(n => n.Title == "Call with Blue River").PreviewText);
        // The first two filter options are fixed, and each notebook label carries its note count
        // in parentheses.
        Assert.Equal(["All notes", "Unfiled"], vm.BookFilterOptions.Take(2).Select(o => o.Label));
        Assert.Contains(vm.BookFilterOptions, o => o.Label == "Website Refresh (1)");
        var all = vm.Notes.Count;

        // Index 1 is Unfiled, whose notes all have an empty BookId.
        vm.SelectedBookFilter = vm.BookFilterOptions[1];
        Assert.All(vm.Notes, n => Assert.Equal(Guid.Empty, n.BookId));
        Assert.DoesNotContain(vm.Notes, n => n.Title == "Home page ideas");
        vm.SelectedBookFilter = vm.BookFilterOptions.Single(o => o.Label == "Website Refresh (1)");
        Assert.Equal("Home page ideas", Assert.Single(vm.Notes).Title);
        // Index 0, All notes, must bring back the full count seen before filtering.
        vm.SelectedBookFilter = vm.BookFilterOptions[0];
        Assert.Equal(all, vm.Notes.Count);

        vm.SearchText = "CLIENTS";   // a tag
        Assert.Equal("Call with Blue River", Assert.Single(vm.Notes).Title);
        vm.SearchText = "factory";   // body text
        Assert.Equal("Home page ideas", Assert.Single(vm.Notes).Title);
        vm.SearchText = "shopping";  // title
        Assert.Equal("Shopping list", Assert.Single(vm.Notes).Title);
    }

    [Fact]
    public async Task New_note_with_title_and_body_is_saved_listed_and_reopens()
    {
        var vm = await NewNoteAsync(await OpenAsync());
        // A new note starts with the default title and can be saved at once.
        Assert.Equal("Untitled note", vm.SelectedNoteTitle);
        Assert.True(vm.SaveNoteCommand.CanExecute(null));

        vm.SelectedNoteTitle = "Kickoff";
        vm.SelectedNoteHtml = "<p>Agreed on the <b>date</b></p>";
        await vm.SaveNoteCommand.ExecuteAsync(null);
        Assert.Equal("Saved.", vm.StatusMessage);
        // The list is newest first, so the saved note is at index 0; its preview is the body with
        // the tags stripped: "<p>Agreed on the <b>date</b></p>" becomes "Agreed on the date".
        Assert.Equal("Kickoff", vm.Notes[0].Title);
        Assert.Equal("Agreed on the date", vm.Notes[0].PreviewText);

        // A second page with its own cache must read the note from the portal, which proves the
        // HTML was stored and not just kept in memory.
        var again = await OpenAsync();
        again.SelectedNote = again.Notes.Single(n => n.Title == "Kickoff");
        // Selecting a note loads its body in the background.
        await Until(() => !again.IsLoadingNote);
        Assert.Equal("<p>Agreed on the <b>date</b></p>", again.SelectedNoteHtml);
    }

    [Fact]
    public async Task Tag_is_added_found_by_search_and_removed()
    {
        var vm = await NewNoteAsync(await OpenAsync());
        // The id is kept so the note can be matched after a search by tag.
        var id = vm.SelectedNote!.NoteId;

        vm.NewTagText = "travel-2026";
        await vm.AddTagCommand.ExecuteAsync(null);
        vm.NewTagText = "TRAVEL-2026";   // already there: only clears the input
        await vm.AddTagCommand.ExecuteAsync(null);
        // Single proves the differently cased duplicate was not added as a second tag.
        var tag = Assert.Single(vm.Tags);
        Assert.Equal("travel-2026", tag.Tag);
        Assert.Equal("", vm.NewTagText);

        vm.SearchText = "travel-2026";
        Assert.Equal(id, Assert.Single(vm.Notes).NoteId);

        await vm.RemoveTagCommand.ExecuteAsync(tag);
        Assert.Empty(vm.Tags);
        // Clearing first makes the next assignment a real change, so the filter runs again over
        // the note's updated tags.
        vm.SearchText = "";
        vm.SearchText = "travel-2026";
        Assert.Empty(vm.Notes);
    }

    [Fact]
    public async Task Notebook_is_created_filled_emptied_renamed_and_deleted_by_its_owner_only()
    {
        var recorder = new Recorder();
        var vm = await NewNoteAsync(await OpenAsync(recorder));
        var name = "Travel";
        // The lambda captures name, so reassigning it later changes what the rename prompt
        // answers.
        vm.PromptTextAsync = (_, _, _) => Task.FromResult<string?>(name);
        vm.ConfirmAsync = (_, _, _) => Task.FromResult(true);

        await vm.NewNotebookCommand.ExecuteAsync(null);   // and move the open note into it
        Assert.Equal("Moved to Travel.", vm.StatusMessage);
        // The label includes the moved note, so it is "Travel (1)"; the BookId is kept because the
        // label changes with the count.
        var book = vm.BookFilterOptions.Single(o => o.Label == "Travel (1)").BookId;

        // The move runs in the background, so the test waits for the notebook's count to fall to
        // zero.
        vm.SelectedNoteBook = vm.MoveBookOptions[0];      // back to Unfiled
        await Until(() => vm.BookFilterOptions.Any(o => o.Label == "Travel (0)"));
        Assert.Equal("Moved to Unfiled.", vm.StatusMessage);
        // Checks the start of the last recorded JSON body: an unassign request for the notebook's
        // id.
        Assert.Contains($"/noteBooks/assign {{\"book_id\":\"{book}\",\"assign\":false,", recorder.Sent.Last());

        // Set before the rename so the prompt answers with the new name.
        name = "Trips";
        vm.SelectedBookFilter = vm.BookFilterOptions.Single(o => o.BookId == book);
        await vm.RenameNotebookCommand.ExecuteAsync(null);
        Assert.Contains(vm.BookFilterOptions, o => o.Label == "Trips (0)");

        // A seeded notebook that the signed-in admin did not create; its delete must be refused
        // with the owner-only message.
        vm.SelectedBookFilter = vm.BookFilterOptions.Single(o => o.Label.StartsWith("Team Handbook"));
        await vm.DeleteNotebookCommand.ExecuteAsync(null);
        Assert.Equal("Only the person who created this notebook can delete it.", vm.ErrorMessage);

        vm.SelectedBookFilter = vm.BookFilterOptions.Single(o => o.BookId == book);
        await vm.DeleteNotebookCommand.ExecuteAsync(null);
        Assert.DoesNotContain(vm.BookFilterOptions, o => o.BookId == book);
        // Deleting the notebook that the filter was showing moves the filter back to All notes.
        Assert.True(vm.SelectedBookFilter!.IsAll);
        Assert.Contains(vm.BookFilterOptions, o => o.Label.StartsWith("Team Handbook"));
    }

    [Fact]
    public async Task A_broken_connection_while_tagging_or_renaming_a_notebook_shows_the_error_and_keeps_the_name()
    {
        var recorder = new Recorder();
        var vm = await NewNoteAsync(await OpenAsync(recorder));
        // The tag add request is made to fail before it reaches the portal.
        recorder.Unreachable = "/noteTag/add";
        vm.NewTagText = "lost";
        await vm.AddTagCommand.ExecuteAsync(null);
        Assert.Equal("Couldn't add tag.", vm.ErrorMessage);
        // A failed add leaves the tag list unchanged.
        Assert.Empty(vm.Tags);

        recorder.Unreachable = "/noteBook/update";
        vm.PromptTextAsync = (_, _, _) => Task.FromResult<string?>("Renamed");
        // The first option with a Book is a real notebook, not All notes or Unfiled.
        vm.SelectedBookFilter = vm.BookFilterOptions.First(o => o.Book is not null);
        var name = vm.SelectedBookFilter.Book!.Name;
        await vm.RenameNotebookCommand.ExecuteAsync(null);
        Assert.Equal("Couldn't rename notebook.", vm.ErrorMessage);
        // On failure the notebook keeps the name it had before the rename.
        Assert.Equal(name, vm.SelectedBookFilter.Book!.Name);
    }

    [Fact]
    public async Task History_lists_both_earlier_versions_and_a_restored_one_stays()
    {
        var vm = await NewNoteAsync(await OpenAsync());
        var id = vm.SelectedNote!.NoteId;
        vm.SelectedNoteHtml = "<p>first</p>";
        // Two saves give the note history to list and restore from.
        await vm.SaveNoteCommand.ExecuteAsync(null);
        vm.SelectedNoteHtml = "<p>second</p>";
        await vm.SaveNoteCommand.ExecuteAsync(null);

        List<string> listed = [];
        // Takes the place of the history window: it loads the revisions, records their bodies, and
        // returns the revision from the first save as the one to restore.
        vm.ShowHistoryDialogAsync = async history =>
        {
            await history.LoadAsync();   // as NoteHistoryWindow does when it opens
            listed = history.Revisions.Select(r => r.Source.Note).ToList();
            return history.Revisions.Single(r => r.Source.Note == "<p>first</p>").Source;
        };
        await vm.OpenHistoryCommand.ExecuteAsync(null);
        // Sorted because the listing order is not under test; the two entries are the note's empty
        // starting body and the first save, not the current "<p>second</p>".
        Assert.Equal(["", "<p>first</p>"], listed.Order());

        // A separate page reloads from the portal to show that the restore was saved.
        var again = await OpenAsync();
        again.SelectedNote = again.Notes.Single(n => n.NoteId == id);
        await Until(() => !again.IsLoadingNote);
        Assert.Equal("<p>first</p>", again.SelectedNoteHtml);
    }

    [Fact]
    public async Task Note_is_deleted_only_after_confirming()
    {
        var vm = await NewNoteAsync(await OpenAsync());
        var id = vm.SelectedNote!.NoteId;

        // A declined confirm must leave the note in the list.
        vm.ConfirmAsync = (_, _, _) => Task.FromResult(false);
        await vm.DeleteNoteCommand.ExecuteAsync(null);
        Assert.Contains(vm.Notes, n => n.NoteId == id);

        vm.ConfirmAsync = (_, _, _) => Task.FromResult(true);
        await vm.DeleteNoteCommand.ExecuteAsync(null);
        Assert.Equal("Deleted.", vm.StatusMessage);
        // A fresh page is used so that a locally removed row that still exists on the portal would
        // fail the test.
        Assert.DoesNotContain((await OpenAsync()).Notes, n => n.NoteId == id);
    }
}

/// <summary>
/// Runs on Avalonia's headless platform through AvaloniaFact; here the WebView's child is a TextBox
/// whose Text the test reads as the page's HTML.
/// </summary>
public sealed class RichTextEditorTests
{
    [AvaloniaFact]
    public void Ready_pushes_the_html_and_page_messages_set_HtmlText_without_echo()
    {
        var editor = new RichTextEditor { HtmlText = "<p>start</p>" };
        // Showing the window attaches the editor so it creates its web view.
        new Window { Content = editor }.Show();
        Dispatcher.UIThread.RunJobs();   // browser created, page loaded, "__ready__"
        // Web is the name the editor gives its WebView.
        var web = editor.FindControl<WebView>("Web")!;
        var body = (TextBox)web.Child!;
        // The initial HtmlText is pushed into the page once it is ready.
        Assert.Equal("<p>start</p>", body.Text);

        // What the page posts becomes HtmlText and is not pushed back into the page.
        var post = (Action<object, WebViewMessageReceivedEventArgs>)typeof(WebView)
            .GetField(nameof(WebView.WebMessageReceived), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(web)!;
        post(web, new WebViewMessageReceivedEventArgs("<p>typed</p>"));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("<p>typed</p>", editor.HtmlText);
        // The posted HTML updates HtmlText but is not written back into the page, which still
        // shows "<p>start</p>".
        Assert.Equal("<p>start</p>", body.Text);

        // A user edit is posted as the page's HTML; a change from the bound side is pushed.
        body.Text = "<p>edited</p>";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("<p>edited</p>", editor.HtmlText);
        editor.HtmlText = "<p>restored</p>";
        // Pending dispatcher jobs are run so the push to the page has happened before the check.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("<p>restored</p>", body.Text);
    }
}
