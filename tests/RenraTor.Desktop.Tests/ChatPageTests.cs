/*
 * Drives the Spaces page view model as signed-in users against one portal fixture shared by all
 * tests in the class. Each test body runs through OnOneThread, which installs a single-thread
 * SynchronizationContext and pumps the continuations it receives on the test thread, so the view
 * model resumes its awaits as it would on the UI thread. OpenAsync signs in with password and MFA
 * code, builds the page with its own cache folder and a ManualClock, starts navigation without
 * awaiting it and waits with Until for the room's detail. ManualClock holds the page's poll delay,
 * so a test lets exactly one poll run with PollAsync.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging.Abstractions;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Tests;

/// <summary>The Spaces page on one thread, as the UI runs it; its poll runs when a test lets it.</summary>
public sealed class ChatPageTests : IClassFixture<PortalFixture>
{
    /// <summary>
    /// The second user in these tests, with user id 2, the owner's counterpart for posts and
    /// membership changes.
    /// </summary>
    private const string SamEmail = "sam@renrator.local";
    /// <summary>
    /// IClassFixture shares one fixture, and so one store, across every test in this class; rooms,
    /// messages and roles changed by one test stay for the next.
    /// </summary>
    private readonly PortalFixture _portal;
    /// <summary>
    /// Cancelled when each test ends, which stops the navigation started for every page that test
    /// opened.
    /// </summary>
    private readonly CancellationTokenSource _pages = new();

    public ChatPageTests(PortalFixture portal) => _portal = portal;

    [Fact]
    public void Spaces_lists_rooms_opens_a_thread_with_members_and_polls_in_others_posts() => OnOneThread(async () =>
    {
        var (vm, clock, _) = await OpenAsync(PortalFixture.AdminEmail, "General");
        Assert.Contains(vm.Rooms, r => r.RoomName == "Website Refresh");
        Assert.Contains(vm.Messages, m => m.PlainText == "Welcome to the General space." && m.IsMine);
        Assert.Contains(vm.Messages, m => m.SenderName == "Sam Staff" && m.IsFromOther);
        Assert.Equal(["Alex Admin", "Sam Staff"], vm.Members.Select(m => m.DisplayName));
        Assert.Equal("2", vm.MemberCountDisplay);

        var (samApi, _) = await SignInAsync(SamEmail);
        // Sam posts through the API, not through the page, so only a poll can bring the message
        // in.
        await samApi.AddRoomMessageAsync(new PortalRoomChatPost { RoomId = 1, UserId = 2, Message = "Posted from Sam's desk" });
        await clock.PollAsync();
        Assert.Contains(vm.Messages, m => m.PlainText == "Posted from Sam's desk" && m.IsFromOther);
    });

    [Fact]
    public void A_message_is_sent_edited_and_deleted_after_confirming_and_an_empty_one_cannot_be_sent() => OnOneThread(async () =>
    {
        var (vm, _, api) = await OpenAsync(PortalFixture.AdminEmail, "General");
        vm.ComposerText = "   ";
        // A whitespace-only draft leaves Send disabled.
        Assert.False(vm.SendCommand.CanExecute(null));

        var mine = await SendAsync(vm, "Draft agenda");
        Assert.True(mine.IsMine);
        Assert.Equal("", vm.ComposerText);

        vm.BeginEditMessageCommand.Execute(mine);
        mine.EditText = "Final agenda";
        await vm.SaveEditMessageCommand.ExecuteAsync(mine);
        Assert.False(mine.IsEditing);
        // The edit is checked on the portal, not only in the local message.
        Assert.Contains(await api.GetRoomMessagesAsync(1), m => m.ChatId == mine.ChatId && m.Message == "Final agenda");

        vm.AskDeleteMessageCommand.Execute(mine);
        Assert.True(mine.IsConfirmingDelete);
        await vm.DeleteMessageCommand.ExecuteAsync(mine);
        Assert.DoesNotContain(mine, vm.Messages);
        Assert.DoesNotContain(await api.GetRoomMessagesAsync(1), m => m.ChatId == mine.ChatId);
    });

    [Fact]
    public void An_admin_creates_a_room_which_opens_and_renames_it_as_its_owner() => OnOneThread(async () =>
    {
        var (vm, _, _) = await OpenAsync(PortalFixture.AdminEmail, "General");
        vm.StartCreateRoomCommand.Execute(null);
        vm.NewRoomName = "Q3 Strategy";
        await vm.CreateRoomCommand.ExecuteAsync(null);
        Assert.False(vm.IsCreatingRoom);
        Assert.Equal("Q3 Strategy", vm.SelectedRoom?.RoomName);
        // Room detail loads after the selection changes, so the test waits for it before checking
        // ownership.
        await Until(() => vm.RoomDetail?.RoomId == vm.SelectedRoom.RoomId);

        Assert.True(vm.IsRoomOwner);
        vm.StartRenameCommand.Execute(null);
        vm.RenameText = "Q3 Plans";
        await vm.SaveRenameCommand.ExecuteAsync(null);
        Assert.False(vm.IsRenaming);
        Assert.Contains(vm.Rooms, r => r.RoomName == "Q3 Plans");
        Assert.DoesNotContain(vm.Rooms, r => r.RoomName == "Q3 Strategy");
    });

    [Fact]
    public void Members_are_added_promoted_demoted_and_removed_and_the_count_follows() => OnOneThread(async () =>
    {
        var (vm, _, _) = await OpenAsync(PortalFixture.AdminEmail, "Website Refresh");
        // The room starts with only the admin as a member.
        Assert.Equal("1", vm.MemberCountDisplay);

        await vm.OpenAddMemberCommand.ExecuteAsync(null);
        await vm.AddMemberCommand.ExecuteAsync(Assert.Single(vm.AvailableUsers, u => u.FullName == "Sam Staff"));
        Assert.Equal("2", vm.MemberCountDisplay);
        // Sam was the only user not yet in the room, so the pick list empties once he is added.
        Assert.Empty(vm.AvailableUsers);
        // Looked up again on each use, so every assertion reads the entry now in Members.
        PortalRoomUser Sam() => vm.Members.Single(m => m.UserId == 2);
        Assert.True(Sam().CanPromote && !Sam().CanDemote && Sam().CanRemove);

        await vm.PromoteMemberCommand.ExecuteAsync(Sam());
        Assert.True(Sam().IsAdmin && Sam().CanDemote);
        await vm.DemoteMemberCommand.ExecuteAsync(Sam());
        Assert.False(Sam().IsAdmin);
        await vm.RemoveMemberCommand.ExecuteAsync(Sam());
        Assert.Equal("1", vm.MemberCountDisplay);
    });

    [Fact]
    public void An_ai_mode_message_waits_then_the_answer_arrives_as_another_message() => OnOneThread(async () =>
    {
        var (vm, clock, _) = await OpenAsync(PortalFixture.AdminEmail, "General");
        vm.AiMode = true;
        var question = await SendAsync(vm, "What is due this week?");
        // An AI-mode question stays marked as waiting until a poll brings the answer.
        Assert.True(question.AiWaiting);

        await clock.PollAsync();
        Assert.False(question.AiWaiting);
        var answer = vm.Messages.Last();
        Assert.True(answer.IsAssistant && !answer.IsFromOther);
        Assert.Contains("\"What is due this week?\"", answer.PlainText);
    });

    [Fact]
    public void A_poll_merges_without_duplicates_and_keeps_an_open_edit() => OnOneThread(async () =>
    {
        var (samApi, _) = await SignInAsync(SamEmail);
        var (vm, clock, api) = await OpenAsync(PortalFixture.AdminEmail, "General");
        var mine = await SendAsync(vm, "Kickoff at 10");
        vm.BeginEditMessageCommand.Execute(mine);
        mine.EditText = "Kickoff at 11";
        await samApi.AddRoomMessageAsync(new PortalRoomChatPost { RoomId = 1, UserId = 2, Message = "See you there" });
        // The portal copy changes while the edit is open; the poll must not overwrite the local
        // message or the draft.
        await api.UpdateRoomMessageAsync(new PortalRoomChat { ChatId = mine.ChatId, Message = "Kickoff at 9" });

        await clock.PollAsync();
        Assert.Equal(vm.Messages.Count, vm.Messages.Select(m => m.ChatId).Distinct().Count());
        Assert.Same(mine, vm.Messages.Single(m => m.ChatId == mine.ChatId));
        Assert.True(mine.IsEditing);
        Assert.Equal(("Kickoff at 10", "Kickoff at 11"), (mine.Message, mine.EditText));
        Assert.Contains(vm.Messages, m => m.PlainText == "See you there");

        vm.CancelEditMessageCommand.Execute(mine);
        await clock.PollAsync();
        // Once the edit is cancelled, the next poll applies the portal's text.
        Assert.Equal("Kickoff at 9", mine.Message);
    });

    [Fact]
    public void A_failed_delete_of_a_message_already_gone_from_the_thread_counts_as_deleted() => OnOneThread(async () =>
    {
        var (vm, _, api) = await OpenAsync(PortalFixture.AdminEmail, "General");
        var mine = await SendAsync(vm, "Typo");
        // Removed on the portal first, so the page's own delete then fails; the page still drops
        // the message and shows no error.
        Assert.True(await api.RemoveRoomMessageAsync(mine.ChatId)); // e.g. deleted on another device

        vm.AskDeleteMessageCommand.Execute(mine);
        await vm.DeleteMessageCommand.ExecuteAsync(mine);
        Assert.DoesNotContain(mine, vm.Messages);
        Assert.Null(vm.ErrorMessage);
    });

    [Fact]
    public void Only_admins_create_only_the_owner_renames_and_room_admins_manage_all_but_the_owner() => OnOneThread(async () =>
    {
        // Sam as a plain member: each of these commands does nothing and no member can be managed.
        var (member, memberClock, _) = await OpenAsync(SamEmail, "General");
        member.StartCreateRoomCommand.Execute(null);
        member.StartRenameCommand.Execute(null);
        await member.OpenAddMemberCommand.ExecuteAsync(null);
        Assert.False(member.CanCreateRoom || member.IsCreatingRoom || member.IsRenaming || member.ShowAddMember);
        Assert.All(member.Members, m => Assert.False(m.CanManage));

        var (owner, _, _) = await OpenAsync(PortalFixture.AdminEmail, "General");
        Assert.False(owner.Members.Single(m => m.IsOwner).CanManage);
        await owner.PromoteMemberCommand.ExecuteAsync(owner.Members.Single(m => m.UserId == 2));

        // One poll on Sam's page picks up the promotion made from the owner's page.
        await memberClock.PollAsync();
        Assert.True(member.IsRoomAdmin);
        Assert.False(member.IsRoomOwner);
        Assert.False(member.Members.Single(m => m.IsOwner).CanManage);
        // Demoting restores Sam's role in the shared fixture for the later tests.
        await owner.DemoteMemberCommand.ExecuteAsync(owner.Members.Single(m => m.UserId == 2));
    });

    private async Task<(PortalApiClient Api, AuthState State)> SignInAsync(string email)
    {
        var api = _portal.NewClient();
        var state = new AuthState();
        // Each sign-in gets a fresh client, auth state and a temporary token file, so two users in
        // one test keep separate sessions.
        var auth = new AuthService(api, new TokenStore(Path.GetTempFileName()), state);
        var first = await auth.LoginAsync(email, PortalFixture.Password);
        // The fixture's session store exposes the MFA code issued by the login, which completes
        // the second step.
        Assert.True((await auth.VerifyMfaAsync(first.UserId, _portal.Sessions.PeekCode(first.UserId)!, remember: false)).Success);
        return (api, state);
    }

    /// <summary>Opens the page as the shell does, then the room, once its thread and members are loaded.</summary>
    private async Task<(ChatPageViewModel, ManualClock, PortalApiClient)> OpenAsync(string email, string room)
    {
        var (api, state) = await SignInAsync(email);
        // A separate folder per page keeps the cache and settings of two pages opened in one test
        // apart.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var hybrid = new HybridDataService(new ResponseCache(folder), new AppSettings(Path.Combine(folder, "settings.json")));
        var clock = new ManualClock();
        var vm = new ChatPageViewModel(api, state, hybrid, NullLogger<ChatPageViewModel>.Instance, clock);
        // Navigation keeps running, including its poll loop, until _pages is cancelled, so it is
        // not awaited; Until waits for its results instead.
        _ = vm.OnNavigatedToAsync(_pages.Token);
        await Until(() => vm.Rooms.Any(r => r.RoomName == room));
        vm.SelectedRoom = vm.Rooms.First(r => r.RoomName == room);
        await Until(() => vm.RoomDetail?.RoomId == vm.SelectedRoom.RoomId);
        return (vm, clock, api);
    }

    private static async Task<PortalRoomChat> SendAsync(ChatPageViewModel vm, string text)
    {
        vm.ComposerText = text;
        await vm.SendCommand.ExecuteAsync(null);
        return vm.Messages.Single(m => m.PlainText == text);
    }

    private static async Task Until(Func<bool> done)
    {
        // Up to 400 checks 25 ms apart, about ten seconds; the assertion after the loop reports a
        // condition that never came true.
        for (var i = 0; i < 400 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    /// <summary>Runs the test body and every continuation it posts on this one thread.</summary>
    private void OnOneThread(Func<Task> body)
    {
        // Saved so the test thread's original context is restored whatever the body does.
        var previous = SynchronizationContext.Current;
        var context = new OneThreadContext();
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            // The body runs here until its first await; every continuation after that is posted to
            // Queue.
            var task = body();
            // This continuation runs on the thread pool, not through the queue, so it ends the
            // pump loop when the body finishes, whether it succeeds or fails.
            task.ContinueWith(_ => context.Queue.CompleteAdding(), TaskScheduler.Default);
            // Runs each posted callback on this thread, in order, until the body has finished.
            foreach (var (callback, state) in context.Queue.GetConsumingEnumerable()) callback(state);
            // Rethrows the body's failure, if any, as the test's own.
            task.GetAwaiter().GetResult();
        }
        finally
        {
            // Stops every page this test opened before the context goes away.
            _pages.Cancel();
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    private sealed class OneThreadContext : SynchronizationContext
    {
        public BlockingCollection<(SendOrPostCallback, object?)> Queue { get; } = new();

        public override void Post(SendOrPostCallback d, object? state)
        {
            // Adding after CompleteAdding throws; those late posts are dropped because the pump
            // has stopped.
            try { Queue.Add((d, state)); }
            catch (InvalidOperationException) { } // the test is over
        }
    }

    /// <summary>Holds the page's poll delay until <see cref="PollAsync"/> lets one poll run.</summary>
    private sealed class ManualClock : TimeProvider
    {
        /// <summary>
        /// Released each time the page creates a timer, which means its poll loop is waiting again.
        /// </summary>
        private readonly SemaphoreSlim _waiting = new(0);
        private Action _elapse = () => { };

        public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
        {
            // Only the newest callback is kept; the timer handed back never fires on its own, so
            // only PollAsync ends the delay.
            _elapse = () => callback(state);
            _waiting.Release();
            return new Timer(_ => { });
        }

        /// <summary>Ends the poll's delay, then waits until the loop waits again.</summary>
        public async Task PollAsync()
        {
            // First waits until the loop is sitting in its delay, then ends that delay.
            Assert.True(await _waiting.WaitAsync(10_000));
            _elapse();
            // The next timer shows the poll has finished; releasing it again lets the next
            // PollAsync find the loop already waiting.
            Assert.True(await _waiting.WaitAsync(10_000));
            _waiting.Release();
        }
    }
}
