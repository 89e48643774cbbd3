/*
 * Drives the AI Studio page view model against a fresh portal fixture for each test and checks
 * both what the page shows and the rows that land in the fixture's store (aiThreads, notes,
 * mediaFiles). Every test opens the page through OpenAsync, which signs in, builds the view model
 * and awaits its navigation, so threads, the active thread and its messages are loaded before any
 * assertion. A test can pass a wrapper that routes the client through PortalSpy, whose hook may
 * run, delay, replace or follow each API call by method name. Later and Then shape those spied
 * calls for the polling test.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using PortalServer;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

/// <summary>AI Studio against a fresh stand-in per test (each test changes threads, jobs and tokens).</summary>
public sealed class AiStudioPageTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds one class instance per test, so each test gets its own fixture and store, and
    /// the threads, jobs and tokens one test changes never reach another.
    /// </summary>
    private readonly PortalFixture _portal = new();

    /// <summary>
    /// The IAsyncLifetime hooks start and stop this test's fixture around the test body.
    /// </summary>
    public Task InitializeAsync() => _portal.InitializeAsync();

    public Task DisposeAsync() => _portal.DisposeAsync();

    /// <summary>
    /// wrap receives the signed-in client and returns the one the view model uses; without it the
    /// plain client is passed. Awaiting OnNavigatedToAsync means the thread list and the newest
    /// thread's history are already loaded on return.
    /// </summary>
    private async Task<AiStudioPageViewModel> OpenAsync(Func<IPortalApi, IPortalApi>? wrap = null)
    {
        var (api, auth) = await _portal.SignInAsync();
        var vm = new AiStudioPageViewModel(wrap?.Invoke(api) ?? api, auth);
        await vm.OnNavigatedToAsync(CancellationToken.None);
        return vm;
    }

    /// <summary>
    /// Reads the raw stored thread row, so tests can inspect the requests the page actually sent;
    /// the row is assumed present.
    /// </summary>
    private JsonObject StoredThread(Guid id) => _portal.Store["aiThreads"].FindBy("thread_id", id)!;

    [Fact]
    public async Task Open_lists_the_threads_opens_the_newest_with_its_history_and_shows_the_tokens()
    {
        var vm = await OpenAsync();

        Assert.Equal(new[] { "Website status", "Clinic onboarding plan" }, vm.Threads.Select(t => t.Title));
        Assert.Same(vm.Threads[0], vm.ActiveThread);
        Assert.Equal(new[] { "user", "ai" }, vm.Messages.Select(m => m.Role));
        Assert.Equal("Where does the website refresh stand?", vm.Messages[0].Text);
        // The expected text is built with the same N0 formatting, so the check holds under any
        // culture's group separator.
        Assert.Equal($"AI tokens: {98750:N0} of {100000:N0} left (2% used)", vm.AiTokenSummary);
    }

    [Fact]
    public async Task Thread_list_keeps_only_thread_modules_newest_first()
    {
        var threads = _portal.Store["aiThreads"];
        // Three extra threads with the modules "THREAD_notes", "room" and none are added before
        // the page opens, so the first load already sees them.
        foreach (var (title, module) in new (string, string?)[] { ("Notes chat", "THREAD_notes"), ("Room AI", "room"), ("No module", null) })
            threads.Add(new JsonObject
            {
                ["thread_id"] = Guid.NewGuid().ToString(), ["title"] = title, ["module"] = module, ["staff_id"] = 1,
                ["account_id"] = 1, ["status"] = "ACTIVE", ["create_date"] = "2026-02-01T00:00:00+00:00",
            });

        var vm = await OpenAsync();

        // Only the "THREAD_notes" thread survives the filter, which also shows the module match
        // ignores case; it comes first because it is the newest.
        Assert.Equal(new[] { "Notes chat", "Website status", "Clinic onboarding plan" }, vm.Threads.Select(t => t.Title));
    }

    [Fact]
    public async Task New_thread_answers_in_markdown_and_archiving_it_clears_the_chat()
    {
        var vm = await OpenAsync();
        await vm.NewThreadCommand.ExecuteAsync(null);
        var thread = vm.ActiveThread!;
        Assert.Same(vm.Threads[0], thread);
        Assert.Empty(vm.Messages);

        // The surrounding spaces check that the question is trimmed before sending and the box is
        // cleared after a successful send.
        vm.AiQuery = "  Which photo tasks are open? ";
        await vm.SendCommand.ExecuteAsync(null);
        Assert.Equal("", vm.AiQuery);
        Assert.Equal(new[] { "user", "ai" }, vm.Messages.Select(m => m.Role));
        Assert.Contains("**Stand-in answer**", vm.Messages[1].Text);
        Assert.Contains("- Task: Collect product photos (", vm.Messages[1].Text);
        Assert.Null(vm.ChatError);

        // Archiving the active thread clears the chat at once; the reload proves the portal no
        // longer lists the thread.
        await vm.ArchiveThreadCommand.ExecuteAsync(thread);
        Assert.Null(vm.ActiveThread);
        Assert.Empty(vm.Messages);
        await vm.LoadThreadsCommand.ExecuteAsync(null);
        Assert.DoesNotContain(vm.Threads, t => t.Source.ThreadId == thread.Source.ThreadId);
    }

    [Fact]
    public async Task An_answer_is_copied_as_html_with_its_markdown_and_saved_as_a_note()
    {
        var vm = await OpenAsync();
        var answer = vm.Messages[1];
        (string Html, string Text)? copied = null;
        // The clipboard is replaced by a capture of the HTML and plain-text pair, so copying needs
        // no real clipboard.
        vm.SetClipboardHtmlAsync = (html, text) => { copied = (html, text); return Task.CompletedTask; };

        await vm.CopyMessageCommand.ExecuteAsync(answer);
        // The HTML comes from rendering the markdown answer, while the plain-text half is the
        // unchanged markdown.
        Assert.Contains("<strong>Website Refresh</strong>", copied!.Value.Html);
        Assert.Equal(answer.Text, copied.Value.Text);

        await vm.SaveAsNoteCommand.ExecuteAsync(answer);
        // Saving reports its result through ChatError, not through a separate status field.
        Assert.StartsWith("Saved to notes: AI Studio Note: ", vm.ChatError);
        var note = Assert.Single(_portal.Store["notes"].All(), n => n.GetString("title")!.StartsWith("AI Studio Note"));
        Assert.Contains("<li>Draft home page layout (In Progress)</li>", note.GetString("note"));
        Assert.Equal(1, note.GetInt("creator_id"));
    }

    [Fact]
    public async Task A_media_file_is_uploaded_edited_and_removed()
    {
        var vm = await OpenAsync();
        // A unique file name keeps repeated runs apart; the picker is replaced to return it, and
        // the file is deleted in finally even when the upload throws.
        var file = Path.Combine(Path.GetTempPath(), $"meeting-{Guid.NewGuid():N}.txt");
        await File.WriteAllTextAsync(file, "agenda");
        vm.PickFileAsync = _ => Task.FromResult<string?>(file);
        try { await vm.UploadMediaCommand.ExecuteAsync(null); } finally { File.Delete(file); }

        var item = vm.MediaCatalog[0];
        // The media name defaults to the file name without its extension, and AI use starts
        // switched on.
        Assert.Equal((Path.GetFileNameWithoutExtension(file), true), (item.Name, item.UseAi));
        // The portal stores the file's bytes as base64.
        Assert.Equal(Convert.ToBase64String("agenda"u8.ToArray()), _portal.Store["mediaFiles"].All().Single().GetString("data"));

        item.Name = "Meeting agenda";
        item.UseAi = false;
        await vm.SaveMediaCommand.ExecuteAsync(item);
        // Reloading and finding the item again by MediaId proves the edits were saved on the
        // portal, not only held in the local item.
        await vm.LoadMediaCatalogCommand.ExecuteAsync(null);
        item = vm.MediaCatalog.Single(m => m.MediaId == item.MediaId);
        Assert.Equal(("Meeting agenda", false), (item.Name, item.UseAi));

        await vm.RemoveMediaCommand.ExecuteAsync(item);
        await vm.LoadMediaCatalogCommand.ExecuteAsync(null);
        // After removal only the seeded media file is left.
        Assert.Equal(new[] { "Brand guide" }, vm.MediaCatalog.Select(m => m.Name));
    }

    [Fact]
    public async Task An_empty_question_is_not_sent()
    {
        var vm = await OpenAsync();
        vm.AiQuery = "   ";
        await vm.SendCommand.ExecuteAsync(null);

        // A whitespace-only question sends nothing: the box keeps its text, no message is added
        // and the thread still holds only its one stored request.
        Assert.Equal("   ", vm.AiQuery);
        Assert.Equal(2, vm.Messages.Count);
        Assert.Single(StoredThread(vm.ActiveThread!.Source.ThreadId)["requests"]!.AsArray());
    }

    [Fact]
    public async Task The_query_carries_the_context_switches_and_falls_back_to_the_last_week()
    {
        var vm = await OpenAsync();
        // Saving the answer as a note first gives the notes context something that the answer can
        // list.
        await vm.SaveAsNoteCommand.ExecuteAsync(vm.Messages[1]);
        (vm.UseNotes, vm.UseTasks, vm.IncludeTimeLogs, vm.IncludeCosts, vm.LogStart) = (true, false, false, true, null);
        (vm.AiEngine, vm.ResponseStyle, vm.Instructions) = ("openai", "Bulleted", "Be brief");

        vm.AiQuery = "Which studio notes mention tasks?";
        await vm.SendCommand.ExecuteAsync(null);

        // The last stored request is the one this send produced.
        var sent = StoredThread(vm.ActiveThread!.Source.ThreadId)["requests"]!.AsArray().Last()!.AsObject();
        Assert.Equal((true, false, false, false, true), (sent.GetBool("use_notes"), sent.GetBool("use_tasks"),
            sent.GetBool("use_log_activity"), sent.GetBool("include_time_logs"), sent.GetBool("include_costs")));
        // Both module fields carry "thread_tasks" even with tasks switched off, so they come from
        // the thread, not from the context switches.
        Assert.Equal(("openai", "Bulleted", "Be brief", "thread_tasks", "thread_tasks"), (sent.GetString("ai_engine"),
            sent.GetString("response_style"), sent.GetString("instructions"), sent.GetString("module"), sent.GetString("thread_module")));
        var start = DateTimeOffset.Parse(sent.GetString("log_start")!);
        // With LogStart cleared, the request starts its log window a week back; one minute of
        // slack absorbs the time the test takes.
        Assert.InRange(DateTimeOffset.Now.AddDays(-7) - start, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Contains("- Note: AI Studio Note", vm.Messages[^1].Text);
        Assert.DoesNotContain("- Task:", vm.Messages[^1].Text);
    }

    [Fact]
    public async Task Without_an_answer_the_history_is_polled_and_the_wait_ends_with_a_notice()
    {
        // record picks the spy's behaviour for each of the two sends below.
        var record = true;
        AiStudioPageViewModel vm = null!;
        // With record set, the query runs for real but its replies are dropped, so the answer can
        // only be found in the history. With record cleared the query is never sent, and each
        // history read cancels the send after it returns, ending the wait with no answer.
        vm = await OpenAsync(api => PortalSpy.Wrap(api, (name, call) => name switch
        {
            // The portal answers later: the reply list is empty, the answer lands in the history (or not).
            nameof(IPortalApi.AiKnowledgeQueryAsync) => Later(record ? (Task<IReadOnlyList<AiQueryResponse>>)call() : null),
            nameof(IPortalApi.GetAiThreadHistoryAsync) when !record => Then((Task<PortalAiThread>)call(), () => vm.SendCommand.Cancel()),
            _ => call(),
        }));

        vm.AiQuery = "Where is the clinic import?";
        await vm.SendCommand.ExecuteAsync(null);
        // The answer found in the history quotes the question, so its arrival shows the history
        // poll worked.
        Assert.Contains("> Where is the clinic import?", vm.Messages[^1].Text);
        Assert.Null(vm.ChatError);

        record = false;
        vm.AiQuery = "Anything new?";
        await vm.SendCommand.ExecuteAsync(null);
        // Without an answer, the question stays the last message and the page shows the
        // still-working notice instead of an error.
        Assert.Equal("Anything new?", vm.Messages[^1].Text);
        Assert.Equal("AI is still working. Reselect the thread in a moment to pick up the response.", vm.ChatError);
    }

    /// <summary>
    /// Awaits the real call when one is given, so its effect on the portal happens, then hands back
    /// an empty reply list either way.
    /// </summary>
    private static async Task<IReadOnlyList<AiQueryResponse>> Later(Task<IReadOnlyList<AiQueryResponse>>? answered)
    {
        if (answered is not null) await answered;
        return [];
    }

    /// <summary>
    /// Runs after only once the call has finished, just before its result reaches the caller.
    /// </summary>
    private static async Task<T> Then<T>(Task<T> call, Action after)
    {
        var result = await call;
        after();
        return result;
    }

    /// <summary>Passes every <see cref="IPortalApi"/> call to the real client through a hook.</summary>
    public class PortalSpy : DispatchProxy
    {
        /// <summary>
        /// DispatchProxy builds the proxy with a parameterless constructor, so the client and hook
        /// are set after creation in Wrap.
        /// </summary>
        private IPortalApi _api = null!;
        private Func<string, Func<object>, object> _hook = null!;

        public static IPortalApi Wrap(IPortalApi api, Func<string, Func<object>, object> hook)
        {
            // The proxy returned is typed as IPortalApi; casting it through object reaches the
            // PortalSpy instance behind it.
            var spy = Create<IPortalApi, PortalSpy>();
            ((PortalSpy)(object)spy)._api = api;
            ((PortalSpy)(object)spy)._hook = hook;
            return spy;
        }

        /// <summary>
        /// Every interface call arrives here with its method name and a thunk that forwards the
        /// same arguments to the real client; a hook that never calls the thunk skips the real
        /// call, and whatever it returns becomes the call's result.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            _hook(method!.Name, () => method.Invoke(_api, args)!);
    }
}
