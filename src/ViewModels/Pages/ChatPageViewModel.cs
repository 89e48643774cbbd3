using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// Spaces – the room chat surface. Lists the caller's rooms and polls the
/// open room's thread and member roster. Messages can be sent (optionally as
/// an AI request), edited and deleted by their author. Admins create rooms;
/// the room's creator renames it; the creator or a room admin manages
/// members.
/// </summary>
public sealed partial class ChatPageViewModel : PageViewModel
{
    /// <summary>Poll cadence: 5s keeps an active exchange feeling live.</summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    private readonly ILogger<ChatPageViewModel> _log;
    private readonly TimeProvider _clock;
    /// <summary>
    /// None until the page is navigated to.
    /// </summary>
    private CancellationToken _pageCt = CancellationToken.None;
    /// <summary>Serialises the background poll's nudges so two never race.</summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    private List<PortalAccountUser> _accountUsers = new();
    private bool _pollingPaused;
    /// <summary>Member fingerprint behind the last ObservableCollection rebuild.</summary>
    private string? _membersKey;

    public ChatPageViewModel(
        IPortalApi portal,
        AuthState auth,
        HybridDataService hybrid,
        ILogger<ChatPageViewModel> log,
        TimeProvider? clock = null)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
        _log = log;
        _clock = clock ?? TimeProvider.System;

        Rooms = new ObservableCollection<PortalRoom>();
        Messages = new ObservableCollection<PortalRoomChat>();
        Members = new ObservableCollection<PortalRoomUser>();
        AvailableUsers = new ObservableCollection<PortalAccountUser>();

        _composerText = string.Empty;
        _newRoomName = string.Empty;
        _renameText = string.Empty;
    }

    public override string NavKey => "spaces";

    public override string Title => "Spaces";

    public ObservableCollection<PortalRoom> Rooms { get; }

    public ObservableCollection<PortalRoomChat> Messages { get; }

    public ObservableCollection<PortalRoomUser> Members { get; }

    public ObservableCollection<PortalAccountUser> AvailableUsers { get; }

    /// <summary>Signals the view to scroll the transcript to its newest message.</summary>
    public event EventHandler? ScrollToEndRequested;

    [ObservableProperty] private bool _isLoadingRooms;

    [ObservableProperty] private bool _isLoadingThread;

    [ObservableProperty] private string? _errorMessage;

    /// <summary>True only when the thread nudge failed: the list is the last good snapshot and the next poll retries into it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private bool _isOffline;

    /// <summary>Selecting a room kicks its thread load; clears the previous one inline first.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRoom))]
    [NotifyPropertyChangedFor(nameof(RoomTitle))]
    [NotifyPropertyChangedFor(nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private PortalRoom? _selectedRoom;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRoomOwner))]
    [NotifyPropertyChangedFor(nameof(IsRoomAdmin))]
    [NotifyPropertyChangedFor(nameof(MemberCountDisplay))]
    private PortalRoom? _roomDetail;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private string _composerText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ComposerWatermark))]
    private bool _aiMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSend))]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    private bool _isSending;

    [ObservableProperty] private bool _isCreatingRoom;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CreateRoomCommand))]
    private string _newRoomName;

    [ObservableProperty] private bool _isRenaming;

    [ObservableProperty] private string _renameText;

    [ObservableProperty] private bool _showAddMember;

    public bool HasRoom => SelectedRoom is not null;

    public string RoomTitle => SelectedRoom?.DisplayName ?? "Select a space";

    /// <summary>
    /// Case-insensitive, so "Admin" and "admin" both qualify.
    /// </summary>
    public bool CanCreateRoom =>
        string.Equals(_auth.User?.Role, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>The room's creator; gates renaming.</summary>
    public bool IsRoomOwner => RoomDetail is not null && RoomDetail.UserId == _auth.UserId;

    /// <summary>The room's creator or a room admin: gates adding, promoting, demoting and removing members.</summary>
    public bool IsRoomAdmin =>
        RoomDetail is not null
        && (RoomDetail.UserId == _auth.UserId
            || RoomDetail.Users.Any(u => u.UserId == _auth.UserId && u.IsAdmin));

    public string MemberCountDisplay =>
        Members.Count > 0
            ? Members.Count.ToString(CultureInfo.InvariantCulture)
            : string.Empty;

    /// <summary>
    /// Offline blocks sending so a post isn't attempted while the thread can't be re-read.
    /// </summary>
    public bool CanSend => HasRoom && !IsOffline && !IsSending && !string.IsNullOrWhiteSpace(ComposerText);

    public string ComposerWatermark =>
        AiMode ? "Ask Work AI anything (e.g. Write a marketing plan for spring)…" : "Write a message…";

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        // Kept so commands, selection changes and window nudges share the page's lifetime.
        _pageCt = ct;
        // CanCreateRoom reads the signed-in role; notifying makes the bindings re-read it.
        OnPropertyChanged(nameof(CanCreateRoom));
        await LoadRoomsAsync(ct).ConfigureAwait(true);

        while (!ct.IsCancellationRequested)
        {
            // Delays through the injected clock, so a custom TimeProvider controls the cadence.
            await Task.Delay(PollInterval, _clock, ct).ConfigureAwait(true); // throws on navigate-away
            // A paused poll or an unselected room skips the tick but keeps the loop alive.
            if (_pollingPaused || SelectedRoom is null)
            {
                continue;
            }
            await RefreshThreadAsync(scrollIfNew: true, ct).ConfigureAwait(true);
        }
    }

    /// <summary>Lets the view suspend the background poll without tearing the page down.</summary>
    public void SetPollingPaused(bool paused) => _pollingPaused = paused;

    /// <summary>The window regained focus: refresh the open room now instead of waiting for the next poll. No-op until a room is open.</summary>
    public void OnWindowActivated()
    {
        if (_pageCt.IsCancellationRequested || SelectedRoom is null)
        {
            return;
        }
        // RefreshThreadAsync catches its own exceptions, so the discarded task never faults.
        _ = RefreshThreadAsync(scrollIfNew: true, _pageCt);
    }

    partial void OnSelectedRoomChanged(PortalRoom? value)
    {
        // Cleared before the new load starts, so the previous room's rows, roster and picker never
        // show under the new title.
        Messages.Clear();
        Members.Clear();
        AvailableUsers.Clear();
        RoomDetail = null;
        // Reset so the next roster always rebuilds Members, even if it matches the old room's
        // fingerprint.
        _membersKey = null;
        IsRenaming = false;
        ShowAddMember = false;
        ComposerText = string.Empty;
        // Computed property; the Clear above doesn't raise it.
        OnPropertyChanged(nameof(MemberCountDisplay));
        // Clearing still happens on deselect or after navigation away; only the load is skipped.
        if (value is null || _pageCt.IsCancellationRequested)
        {
            return;
        }
        // LoadThreadAsync catches every exception, so the discarded task never faults.
        _ = LoadThreadAsync(value, _pageCt);
    }

    // ------------------------------------------------------------------
    // Loading
    // ------------------------------------------------------------------

    /// <summary>Cache-first load of the account's room list.</summary>
    private async Task LoadRoomsAsync(CancellationToken ct)
    {
        long? aid = _auth.PlatformAccountId;
        if (aid is null)
        {
            return; // no account yet: list stays empty
        }

        IsLoadingRooms = true;
        ErrorMessage = null;
        try
        {
            await _hybrid.LoadListAsync<PortalRoom>(
                $"spaces:rooms:{aid}",
                token => _portal.GetRoomsByAccountAsync(aid.Value, token),
                (list, _) =>
                {
                    // Captured before Rooms is cleared, so the previous selection can be found
                    // again by id among the new objects.
                    int? prior = SelectedRoom?.RoomId;
                    Rooms.Clear();
                    foreach (PortalRoom room in list.OrderBy(r => r.RoomName, StringComparer.OrdinalIgnoreCase))
                    {
                        Rooms.Add(room);
                    }
                    // Keep the user's selection across refreshes; otherwise take the first room.
                    SelectedRoom = Rooms.FirstOrDefault(r => r.RoomId == prior) ?? Rooms.FirstOrDefault();
                    // Cleared as soon as a list is applied, not only in the finally block.
                    IsLoadingRooms = false;
                },
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.LogWarning(ex, "Spaces: room list load failed.");
            ErrorMessage = "Couldn't load spaces.";
        }
        finally
        {
            IsLoadingRooms = false;
        }
    }

    [RelayCommand]
    private Task RefreshAsync() => SafeAsync(LoadRoomsAsync);

    private async Task LoadThreadAsync(PortalRoom room, CancellationToken ct)
    {
        IsLoadingThread = true;
        try
        {
            await _hybrid.LoadListAsync<PortalRoomChat>(
                $"spaces:messages:{room.RoomId}",
                async token =>
                {
                    IReadOnlyList<PortalRoomChat>? fetched =
                        await _portal.GetRoomMessagesAsync(room.RoomId, token).ConfigureAwait(true);
                    // A failed fetch yields an empty list so the loader always gets one; IsOffline
                    // carries the failure.
                    IsOffline = fetched is null; // null = fetch failed
                    return fetched ?? Array.Empty<PortalRoomChat>();
                },
                (list, _) =>
                {
                    // Identity guard: a late response for the prior room lands with its own closure.
                    if (SelectedRoom?.RoomId != room.RoomId)
                    {
                        return;
                    }
                    MergeMessages(list);
                    IsLoadingThread = false;
                    ScrollToEndRequested?.Invoke(this, EventArgs.Empty);
                },
                ct).ConfigureAwait(true);

            await RefreshDetailAsync(room.RoomId, ct).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // Navigation away or room switch mid-load.
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Spaces: thread load failed for room {RoomId}.", room.RoomId);
        }
        finally
        {
            // A load for a room that is no longer open leaves the flag to the open room's load.
            if (SelectedRoom is null || SelectedRoom.RoomId == room.RoomId) IsLoadingThread = false;
        }
    }

    /// <summary>One poll tick / window-activation nudge: re-reads the open room. Fire-and-forget; the gate drops overlapping calls.</summary>
    private async Task RefreshThreadAsync(bool scrollIfNew, CancellationToken ct)
    {
        PortalRoom? room = SelectedRoom;
        if (room is null || ct.IsCancellationRequested)
        {
            return;
        }
        // Wait(0) never blocks. An overlapping nudge returns at once instead of queuing, and its
        // refresh is simply skipped.
        if (!_refreshGate.Wait(0))
        {
            return; // a poll or earlier nudge is still running
        }
        try
        {
            IReadOnlyList<PortalRoomChat>? fetched =
                await _portal.GetRoomMessagesAsync(room.RoomId, ct).ConfigureAwait(true);
            // Checked after the await: the selection may have moved while the fetch was running.
            if (SelectedRoom?.RoomId != room.RoomId)
            {
                return; // room changed while the nudge was in flight
            }
            if (fetched is null)
            {
                IsOffline = true; // keep the snapshot; the next poll retries
                return;
            }
            IsOffline = false;
            if (MergeMessages(fetched) && scrollIfNew)
            {
                ScrollToEndRequested?.Invoke(this, EventArgs.Empty);
            }
            await RefreshDetailAsync(room.RoomId, ct).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Spaces: poll failed for room {RoomId}.", room.RoomId);
        }
        finally
        {
            // Reached only after Wait(0) succeeded. The early returns above the try never touch
            // the gate.
            _refreshGate.Release();
        }
    }

    /// <summary>Pulls the member/permission roster for the open room.</summary>
    private async Task RefreshDetailAsync(int roomId, CancellationToken ct)
    {
        PortalRoom? detail = await _portal.GetRoomDetailAsync(roomId, ct).ConfigureAwait(true);
        if (SelectedRoom?.RoomId != roomId)
        {
            return; // room changed while the nudge was in flight
        }
        if (detail is null)
        {
            IsOffline = true;
            return;
        }
        IsOffline = false;
        RoomDetail = detail;

        // Remove/promote gates are creator-or-admin; the creator row cannot be managed.
        bool manage = IsRoomAdmin;
        foreach (PortalRoomUser u in detail.Users)
        {
            u.IsOwner = u.UserId == detail.UserId;
            u.CanManage = manage && !u.IsOwner;
        }

        // Fingerprint of the roster in server order, e.g. "12:admin:True:Ann|15:member:False:Bo".
        // A change of role, manage permission, name, membership or order triggers a rebuild;
        // identical polls leave Members untouched.
        string key = string.Join('|', detail.Users.Select(u => $"{u.RoomUserId}:{u.Role}:{u.CanManage}:{u.Name}"));
        if (key != _membersKey)
        {
            _membersKey = key;
            Members.Clear();
            foreach (PortalRoomUser u in detail.Users
                .OrderByDescending(u => u.IsOwner)
                .ThenByDescending(u => u.IsAdmin)
                .ThenBy(u => u.DisplayName, StringComparer.OrdinalIgnoreCase))
            {
                Members.Add(u);
            }
            // MemberCountDisplay is computed, so clearing and refilling Members doesn't raise it
            // by itself.
            OnPropertyChanged(nameof(MemberCountDisplay));
        }

        // Keep the add-member picker in step with membership while it's open.
        if (ShowAddMember)
        {
            // Runs after Members is refreshed, because RebuildAvailableUsers filters against
            // Members.
            RebuildAvailableUsers();
        }
    }

    /// <summary>
    /// Reconciles a fresh snapshot into the observable collection. A row
    /// already shown keeps its object, with its text updated unless it is
    /// being edited; rows missing from the snapshot drop out. The collection
    /// is rebuilt only when the resulting sequence differs from what is shown.
    /// </summary>
    /// <returns>True when the message count grew.</returns>
    private bool MergeMessages(IReadOnlyList<PortalRoomChat> fresh)
    {
        // -1 when signed out, so no incoming row is marked mine.
        int userId = _auth.UserId ?? -1;
        // TryAdd keeps the first row if the shown list holds a duplicate ChatId.
        var byId = new Dictionary<Guid, PortalRoomChat>();
        foreach (PortalRoomChat m in Messages)
        {
            if (m.ChatId != Guid.Empty)
            {
                byId.TryAdd(m.ChatId, m);
            }
        }

        int before = Messages.Count;
        var next = new List<PortalRoomChat>(fresh.Count);
        foreach (PortalRoomChat server in fresh)
        {
            // Rows with an empty ChatId never match, so every snapshot brings them in as new
            // objects.
            if (server.ChatId != Guid.Empty && byId.TryGetValue(server.ChatId, out PortalRoomChat? existing))
            {
                // While the author edits, Message is left as it is, so an optimistic save in
                // flight isn't overwritten by a poll. AiWaiting still follows the server.
                if (!existing.IsEditing)
                {
                    existing.Message = server.Message;
                }
                existing.AiWaiting = server.AiWaiting;
                next.Add(existing);
                continue;
            }
            // IsMine is set only on rows entering the list. Reused rows keep the value they
            // already had. UserId 0 never counts as mine.
            server.IsMine = server.UserId != 0 && server.UserId == userId;
            next.Add(server);
        }

        // Rebuild only when the resulting sequence differs by reference. Reused rows keep their
        // objects, so a poll that changes only text or AiWaiting leaves the collection alone and
        // an open editor isn't torn down. For example, shown [A,B] and snapshot [A,B,C] differ in
        // count, so the collection is rebuilt.
        if (next.Count != Messages.Count || !next.Zip(Messages).All(p => ReferenceEquals(p.First, p.Second)))
        {
            Messages.Clear();
            foreach (PortalRoomChat m in next)
            {
                Messages.Add(m);
            }
        }

        // Growth only: a poll that drops one row and adds another (3 shown, 3 fresh) returns
        // false, so it doesn't scroll.
        return Messages.Count > before;
    }

    // ------------------------------------------------------------------
    // Send
    // ------------------------------------------------------------------

    [RelayCommand(CanExecute = nameof(CanSend))]
    private async Task SendAsync()
    {
        // Captured before any await, so the post targets the room and user shown when Send was
        // pressed.
        PortalRoom? roomRef = SelectedRoom;
        LoginToken? user = _auth.User;
        if (roomRef is null || user is null || string.IsNullOrWhiteSpace(ComposerText))
        {
            return;
        }

        IsSending = true;
        ErrorMessage = null;
        try
        {
            var post = new PortalRoomChatPost
            {
                Message = ComposerText.Trim(),
                AiRequest = AiMode,
                UserId = user.IntUserID,
                RoomId = roomRef.RoomId,
                RoomName = roomRef.RoomName,
                PostDate = _clock.GetLocalNow(),
                AccountId = user.PlatformAccountId,
            };

            var row = await _portal.AddRoomMessageAsync(post).ConfigureAwait(true);
            if (row is null)
            {
                ErrorMessage = "Message not sent — couldn't reach GarlaVex Work. Check your connection and try again.";
                return;
            }

            ComposerText = string.Empty;
            // When a poll holds the gate this refresh returns without reading, so the scroll below
            // is raised regardless.
            await RefreshThreadAsync(scrollIfNew: true, _pageCt).ConfigureAwait(true);
            ScrollToEndRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            IsSending = false;
        }
    }

    [RelayCommand]
    private void BeginEditMessage(PortalRoomChat? m)
    {
        // Offline blocks starting an edit, but an edit already open can still be saved.
        if (m is null || !m.IsMine || IsOffline)
        {
            return;
        }
        // One edit/confirm at a time.
        foreach (PortalRoomChat other in Messages)
        {
            other.IsEditing = false;
            other.IsConfirmingDelete = false;
        }
        // Seeded from PlainText, the same value the save compares against to detect "unchanged".
        m.EditText = m.PlainText;
        m.IsEditing = true;
    }

    [RelayCommand]
    private void CancelEditMessage(PortalRoomChat? m)
    {
        if (m is not null)
        {
            m.IsEditing = false;
        }
    }

    /// <summary>
    /// Saves the edit in place, rolling the visible text back if the update
    /// fails.
    /// </summary>
    [RelayCommand]
    private async Task SaveEditMessageAsync(PortalRoomChat? m)
    {
        if (m is null || !m.IsMine)
        {
            return;
        }
        string newText = m.EditText.Trim();
        // Clearing the text closes the editor; it never deletes the message.
        if (newText.Length == 0 || newText == m.PlainText)
        {
            m.IsEditing = false; // unchanged: nothing to save
            return;
        }
        // Restored below if the update fails. The poll leaves Message alone while IsEditing is
        // set, so the optimistic text stays in place during the await.
        string original = m.Message;
        m.Message = newText; // optimistic
        if (!await _portal.UpdateRoomMessageAsync(m).ConfigureAwait(true))
        {
            m.Message = original;
            ErrorMessage = "Couldn't save your edit. Try again when you're back online.";
            return;
        }
        m.IsEditing = false;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void AskDeleteMessage(PortalRoomChat? m)
    {
        if (m is null || !m.IsMine || IsOffline)
        {
            return;
        }
        foreach (PortalRoomChat other in Messages)
        {
            other.IsConfirmingDelete = false;
        }
        m.IsConfirmingDelete = true;
    }

    [RelayCommand]
    private void CancelDeleteMessage(PortalRoomChat? m)
    {
        if (m is not null)
        {
            m.IsConfirmingDelete = false;
        }
    }

    /// <summary>
    /// Deletes the message. When the call reports failure, the thread is
    /// re-read to check whether the message is gone anyway before an error
    /// is shown.
    /// </summary>
    [RelayCommand]
    private async Task DeleteMessageAsync(PortalRoomChat? m)
    {
        // Rows with an empty ChatId cannot be addressed on the server.
        if (m is null || !m.IsMine || m.ChatId == Guid.Empty)
        {
            return;
        }

        bool deleted = await _portal.RemoveRoomMessageAsync(m.ChatId).ConfigureAwait(true);
        if (!deleted)
        {
            // Independent verification: did the thread move on without it?
            PortalRoom? room = SelectedRoom;
            if (room is not null)
            {
                IReadOnlyList<PortalRoomChat>? fresh = await _portal.GetRoomMessagesAsync(room.RoomId).ConfigureAwait(true);
                // Only a successful re-read that lacks the id counts as deleted. A null (offline)
                // re-read leaves the failure standing.
                deleted = fresh is not null && fresh.All(x => x.ChatId != m.ChatId);
            }
        }

        if (!deleted)
        {
            m.IsConfirmingDelete = false;
            ErrorMessage = "Couldn't delete the message. Try again when you're back online.";
            return;
        }

        // Removed locally at once; the next poll reconciles any other changes.
        Messages.Remove(m);
        ErrorMessage = null;
    }

    // ------------------------------------------------------------------
    // Create space
    // ------------------------------------------------------------------

    [RelayCommand]
    private void StartCreateRoom()
    {
        if (!CanCreateRoom)
        {
            return;
        }
        NewRoomName = string.Empty;
        IsCreatingRoom = true;
    }

    [RelayCommand]
    private void CancelCreateRoom() => IsCreatingRoom = false;

    private bool CanCreateRoomNow() => !string.IsNullOrWhiteSpace(NewRoomName);

    [RelayCommand(CanExecute = nameof(CanCreateRoomNow))]
    private async Task CreateRoomAsync()
    {
        LoginToken? user = _auth.User;
        if (user is null || !CanCreateRoom)
        {
            return;
        }

        string name = NewRoomName.Trim();
        // For example, a 60-character name is cut to its first 50.
        if (name.Length > 50) // room names are capped at 50 characters
        {
            name = name[..50];
        }

        var dto = new PortalRoomCreate
        {
            RoomName = name,
            UserId = user.IntUserID,
            PlatformAccountId = user.PlatformAccountId,
            CreateDate = _clock.GetLocalNow(),
        };

        if (!await _portal.AddRoomAsync(dto).ConfigureAwait(true))
        {
            ErrorMessage = "Couldn't create the space. Check your connection and try again.";
            return;
        }

        IsCreatingRoom = false;
        NewRoomName = string.Empty;
        // The reload must finish first so the new room is in Rooms before it is looked up.
        await SafeAsync(LoadRoomsAsync).ConfigureAwait(true);
        // Select the new room: find it by name among the refreshed list.
        SelectedRoom = Rooms.FirstOrDefault(r => string.Equals(r.RoomName, name, StringComparison.Ordinal)) ?? SelectedRoom;
    }

    [RelayCommand]
    private void StartRename()
    {
        if (!IsRoomOwner || SelectedRoom is null)
        {
            return;
        }
        RenameText = SelectedRoom.RoomName ?? string.Empty;
        IsRenaming = true;
    }

    [RelayCommand]
    private void CancelRename() => IsRenaming = false;

    /// <summary>
    /// Renames through the loaded detail record, so the rest of the record is
    /// sent back untouched; the name is rolled back if the update fails.
    /// </summary>
    [RelayCommand]
    private async Task SaveRenameAsync()
    {
        PortalRoom? detail = RoomDetail;
        string newName = RenameText.Trim();
        if (detail is null || !IsRoomOwner || newName.Length == 0)
        {
            return;
        }

        string original = detail.RoomName;
        detail.RoomName = newName; // optimistic
        if (!await _portal.UpdateRoomAsync(detail).ConfigureAwait(true))
        {
            detail.RoomName = original;
            ErrorMessage = "Couldn't rename the space.";
            return;
        }

        IsRenaming = false;
        // Reload the list so the new name shows.
        await SafeAsync(LoadRoomsAsync).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task OpenAddMemberAsync()
    {
        long? aid = _auth.PlatformAccountId;
        if (!IsRoomAdmin || aid is null)
        {
            return;
        }

        ShowAddMember = true;
        // Account users are fetched once per page instance and reused; the picker filters them
        // against the current Members each time.
        if (_accountUsers.Count == 0)
        {
            IReadOnlyList<PortalAccountUser> all = await _portal.GetAccountUsersAsync(aid.Value).ConfigureAwait(true);
            _accountUsers = all.ToList();
        }
        RebuildAvailableUsers();
    }

    [RelayCommand]
    private void CloseAddMember() => ShowAddMember = false;

    private void RebuildAvailableUsers()
    {
        // Anyone already in the room, matched by UserId, is left out of the picker.
        var inRoom = Members.Select(m => m.UserId).ToHashSet();
        AvailableUsers.Clear();
        foreach (PortalAccountUser u in _accountUsers
            .Where(u => !inRoom.Contains(u.UserId))
            .OrderBy(u => u.FullName, StringComparer.OrdinalIgnoreCase))
        {
            AvailableUsers.Add(u);
        }
    }

    [RelayCommand]
    private async Task AddMemberAsync(PortalAccountUser? u)
    {
        PortalRoom? room = SelectedRoom;
        if (u is null || room is null || !IsRoomAdmin)
        {
            return;
        }

        var dto = new PortalRoomUserAdd
        {
            RoomId = room.RoomId,
            UserId = u.UserId,
            Role = "member",
            CreateDate = _clock.GetLocalNow(),
            RoomName = room.RoomName,
        };

        if (!await _portal.AddRoomUserAsync(dto).ConfigureAwait(true))
        {
            ErrorMessage = "Couldn't add that member.";
            return;
        }

        // Reload the roster now rather than waiting for the next poll.
        await SafeAsync(ct => RefreshDetailAsync(room.RoomId, ct)).ConfigureAwait(true);
    }

    [RelayCommand]
    private Task PromoteMemberAsync(PortalRoomUser? u) => SetMemberRoleAsync(u, "admin");

    [RelayCommand]
    private Task DemoteMemberAsync(PortalRoomUser? u) => SetMemberRoleAsync(u, "member");

    private async Task SetMemberRoleAsync(PortalRoomUser? u, string role)
    {
        PortalRoom? room = SelectedRoom;
        // IsRoomAdmin is false while RoomDetail is null, so this compare only runs with a loaded
        // detail.
        if (u is null || room is null || !IsRoomAdmin || u.UserId == RoomDetail?.UserId)
        {
            return; // the creator row is never managed
        }

        string original = u.Role;
        // On failure the role is restored, so the row never shows a role the server rejected.
        u.Role = role; // optimistic; the update sends the rest of the row untouched
        if (!await _portal.UpdateRoomUserAsync(u).ConfigureAwait(true))
        {
            u.Role = original;
            ErrorMessage = "Couldn't change that member's role.";
            return;
        }

        await SafeAsync(ct => RefreshDetailAsync(room.RoomId, ct)).ConfigureAwait(true);
    }

    /// <summary>Removes the member from the room.</summary>
    [RelayCommand]
    private async Task RemoveMemberAsync(PortalRoomUser? u)
    {
        PortalRoom? room = SelectedRoom;
        if (u is null || room is null || !IsRoomAdmin || u.UserId == RoomDetail?.UserId)
        {
            return; // the creator row is never managed
        }

        // Removal is by RoomUserId, the membership row, not the user's id.
        if (!await _portal.RemoveRoomUserAsync(u.RoomUserId).ConfigureAwait(true))
        {
            ErrorMessage = "Couldn't remove that member.";
            return;
        }

        await SafeAsync(ct => RefreshDetailAsync(room.RoomId, ct)).ConfigureAwait(true);
    }

    [RelayCommand]
    private void DismissError() => ErrorMessage = null;

    /// <summary>
    /// Only cancellation is swallowed; other exceptions reach the caller. The page token stops
    /// these reloads on navigation away.
    /// </summary>
    private async Task SafeAsync(Func<CancellationToken, Task> reload)
    {
        try
        {
            await reload(_pageCt).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
