using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// One entry in the notifications feed. Wraps the UI-agnostic
/// <see cref="PortalNotificationRow"/> with the view-only values the page needs:
/// the locally-supplied unread state, a display time-ago, and a small icon/weight
/// pair derived from read state and sender.
/// </summary>
public sealed partial class NotificationItemViewModel : ViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Glyph), nameof(TitleWeight))]
    private bool _isRead;

    public NotificationItemViewModel(PortalNotificationRow row, DateTimeOffset nowUtc)
    {
        Row = row;
        // Set through the field so construction raises no change notifications.
        _isRead = row.Read;
        // A default SendDate means unknown, shown as an empty string rather than a formatted
        // minimum date or an age.
        TimeAgo = row.SendDate == default ? string.Empty : FormatTimeAgo(nowUtc - row.SendDate);
        SentDisplay = row.SendDate == default
            ? string.Empty
            : row.SendDate.ToLocalTime().ToString("MMM dd, yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
    }

    public PortalNotificationRow Row { get; }
    public string Title => Row.Title ?? string.Empty;
    public string Summary => Row.Summary ?? string.Empty;
    public string Body => Row.Body ?? string.Empty;
    /// <summary>The body as plain text, for the reading pane.</summary>
    public string BodyText => HtmlText.ToPlainText(Body);
    public string FromName => Row.FromName;
    public bool FromAgent => Row.FromAgent;

    /// <summary>True when this notification links to a portal task (underlined in the list).</summary>
    public bool IsTaskLink => string.Equals(Row.RefType, "task", System.StringComparison.OrdinalIgnoreCase)
                              && !string.IsNullOrWhiteSpace(Row.RefId);

    /// <summary>True when this notification links to an AI run.</summary>
    public bool IsAiLink => string.Equals(Row.RefType, "ai", System.StringComparison.OrdinalIgnoreCase);

    public string TimeAgo { get; }
    public string SentDisplay { get; }

    /// <summary>MDI glyph: agent = robot; staff read = open envelope; staff unread = closed envelope.</summary>
    public string Glyph => FromAgent ? "mdi-robot-outline"
        : IsRead ? "mdi-email-open-outline" : "mdi-email-outline";

    /// <summary>Bold for unread, regular for read.</summary>
    public FontWeight TitleWeight => IsRead ? FontWeight.Normal : FontWeight.Bold;

    private static string FormatTimeAgo(TimeSpan diff)
    {
        // A send time in the future (clock skew) shows as "0m" instead of a negative value.
        if (diff < TimeSpan.Zero)
        {
            diff = TimeSpan.Zero;
        }

        // Each unit truncates: 59.9 min gives "59m", 90 min gives "1h", 30 h gives "1d", 10 days
        // gives "1w".
        if (diff.TotalMinutes < 60)
        {
            return $"{(int)diff.TotalMinutes}m";
        }

        if (diff.TotalHours < 24)
        {
            return $"{(int)diff.TotalHours}h";
        }

        if (diff.TotalDays < 7)
        {
            return $"{(int)diff.TotalDays}d";
        }

        return $"{(int)(diff.TotalDays / 7)}w";
    }
}

/// <summary>
/// Staff Notifications / Circular (<c>/notifications</c>): the caller's personal
/// merged inbox (simple inbox notifications + direct staff messages), read state, and
/// mark-read actions. Opening a notification marks it read. Task-link
/// rows can open the linked task via the shared task modal. Cache-first under
/// <c>notifications:{platformAccountId}:{userId}</c>; fail-closed for writes.
/// </summary>
public sealed partial class NotificationsPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    private readonly NotificationBadgeService _badge;
    private readonly TimeProvider _clock;

    public NotificationsPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid,
        NotificationBadgeService badge, TimeProvider clock)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
        _badge = badge;
        _clock = clock;
    }

    public override string NavKey => "notifications";
    public override string Title => "Notifications";

    /// <summary>Raised when a task-link notification (or Open task) requests expansion.</summary>
    public event System.EventHandler<PortalTask>? OpenTaskRequested;

    private bool _suppressMarkRead;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _showingCached;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    private NotificationItemViewModel? _selected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeaderText))]
    private int _unreadCount;

    public ObservableCollection<NotificationItemViewModel> Items { get; } = [];
    public bool HasSelection => Selected is not null;

    /// <summary>Header count text ("{feedCount} notifications · {unread} unread").</summary>
    public string HeaderText => UnreadCount > 0
        ? $"{Items.Count} notifications · {UnreadCount} unread"
        : $"{Items.Count} notifications";

    partial void OnSelectedChanged(NotificationItemViewModel? value)
    {
        // Opening an unread notification marks it read;
        // programmatic selection restores (cache refresh) don't.
        if (value is not null && !value.IsRead && !_suppressMarkRead)
        {
            _ = MarkReadAsync(value);
        }
    }

    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null)
        {
            return;
        }

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // Window runs from 30 days back to a day ahead of local now, so items stamped later
            // today still fall inside it.
            var now = _clock.GetLocalNow();
            var request = new InboxNotificationRequest
            {
                UserId = user.IntUserID,
                Start = now.AddDays(-30),
                End = now.AddDays(1)
            };

            // Cache key includes both account and user, so cached rows never cross between users.
            await _hybrid.LoadListAsync(
                $"notifications:{user.PlatformAccountId}:{user.IntUserID}",
                token => FetchMergedAsync(request, token),
                (rows, fromCache) =>
                {
                    // Clearing IsLoading here, not only in finally, lets the list show as soon as
                    // rows arrive, including cached ones.
                    Apply(rows);
                    ShowingCached = fromCache;
                    IsLoading = false;
                },
                ct).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load notifications.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task<IReadOnlyList<PortalNotificationRow>> FetchMergedAsync(
        InboxNotificationRequest request, CancellationToken ct)
    {
        var inboxTask = _portal.GetInboxNotificationsAsync(request, ct);
        // Only the inbox call is bounded by the date window; staff messages are capped at 100
        // instead.
        var staffTask = _portal.GetStaffNotificationsAsync(new StaffNotificationListRequest { Take = 100 }, ct);
        // Both calls run concurrently. If either fails, WhenAll throws and nothing is merged, so
        // Result below never blocks.
        await Task.WhenAll(inboxTask, staffTask).ConfigureAwait(true);

        var merged = inboxTask.Result.Select(PortalNotificationRow.FromInbox)
            .Concat(staffTask.Result.Select(PortalNotificationRow.FromStaff));

        // Newest first; rows with unknown dates sink to the bottom.
        return merged.OrderByDescending(r => r.SendDate).ToList();
    }

    /// <summary>
    /// Rebuilds every row each time the loader delivers rows. TimeAgo is fixed when an item is
    /// built, so it only advances when rows are applied again.
    /// </summary>
    private void Apply(IReadOnlyList<PortalNotificationRow> rows)
    {
        // Capture the Uid before clearing, because the old item objects are discarded. If no new
        // row has that Uid, the selection becomes null.
        var selectedUid = Selected?.Row.Uid;
        var utcNow = _clock.GetUtcNow();
        Items.Clear();
        foreach (var row in rows)
        {
            Items.Add(new NotificationItemViewModel(row, utcNow));
        }

        // Restoring the selection goes through OnSelectedChanged. Without this flag, re-selecting
        // an unread row after a refresh would mark it read as if the user had opened it.
        _suppressMarkRead = true;
        Selected = selectedUid is null ? null : Items.FirstOrDefault(i => i.Row.Uid == selectedUid);
        _suppressMarkRead = false;

        RecountUnread();
    }

    private void RecountUnread()
    {
        // Raised explicitly because the item count may have changed even when the unread count did
        // not.
        UnreadCount = Items.Count(i => !i.IsRead);
        // The item count may have changed even when the unread count did not.
        OnPropertyChanged(nameof(HeaderText));
    }

    /// <summary>Marks one notification read via its source's endpoint (staff vs inbox row).</summary>
    private async Task MarkReadAsync(NotificationItemViewModel item)
    {
        // Optimistic update: the row, count and badge change before the server answers. On failure
        // all three are reverted by the same amounts.
        item.IsRead = true;
        RecountUnread();
        _badge.Adjust(-1);

        bool ok;
        if (item.Row.Source == "staff")
        {
            ok = await _portal.MarkStaffNotificationReadAsync(item.Row.StaffMessageId).ConfigureAwait(true);
        }
        else
        {
            // An inbox-sourced row without an Inbox entity counts as a failure, so it is rolled
            // back rather than left looking read.
            ok = item.Row.Inbox is not null
                 && await _portal.MarkInboxNotificationReadAsync(item.Row.Inbox).ConfigureAwait(true);
        }

        if (!ok)
        {
            item.IsRead = false;
            if (item.Row.Inbox is not null)
            {
                // Keep the cached entity flag in step.
                item.Row.Inbox.Read = false;
            }

            RecountUnread();
            _badge.Adjust(1);
            // Fail closed: read state lives server-side; don't pretend it persisted.
            ErrorMessage = "Couldn't mark the notification read. Marking read needs a connection to the portal.";
        }
    }

    [RelayCommand]
    private async Task MarkAllReadAsync()
    {
        // Snapshot the unread items so the loops below are unaffected by IsRead changing as they
        // go.
        var unread = Items.Where(i => !i.IsRead).ToList();
        if (unread.Count == 0 || IsBusy)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var failed = 0;

            // Staff rows are cleared by one bulk call, so a failed bulk call adds just 1 to
            // failed, however many staff rows it covered.
            if (unread.Any(i => i.Row.Source == "staff"))
            {
                var ok = await _portal.MarkAllStaffNotificationsReadAsync().ConfigureAwait(true);
                if (ok)
                {
                    foreach (var staff in unread.Where(i => i.Row.Source == "staff"))
                    {
                        staff.IsRead = true;
                    }
                }
                else
                {
                    failed++;
                }
            }

            // Inbox rows are marked one at a time; each success sticks even if later ones fail.
            // Inbox rows without an entity are skipped and not counted as failed.
            foreach (var inbox in unread.Where(i => i.Row.Source == "inbox" && i.Row.Inbox is not null))
            {
                if (await _portal.MarkInboxNotificationReadAsync(inbox.Row.Inbox!).ConfigureAwait(true))
                {
                    inbox.IsRead = true;
                }
                else
                {
                    failed++;
                }
            }

            RecountUnread();

            if (failed > 0)
            {
                ErrorMessage = "Some notifications couldn't be marked read. Marking read needs a connection"
                               + " to the portal.";
            }
        }
        finally
        {
            // Runs even after failures, so the bell reflects whatever the server actually
            // recorded.
            IsBusy = false;
            // Mark-all changed the server cache; keep the shell bell in step.
            await _badge.RefreshAsync().ConfigureAwait(true);
        }
    }

    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct)
    {
        await OnNavigatedToAsync(ct).ConfigureAwait(true);
        await _badge.RefreshAsync(ct).ConfigureAwait(true);
    }

    /// <summary>
    /// Opens the selected task-link notification's task through the shared task modal.
    /// Only meaningful for rows tied to a task (RefType=task). Fail-closed.
    /// </summary>
    [RelayCommand]
    private async Task ViewTaskAsync()
    {
        var item = Selected;
        // IsBusy is shared with mark-all, so a task cannot be opened while that is running.
        if (item is null || !item.IsTaskLink || IsBusy)
        {
            return;
        }

        // RefId must parse as a positive invariant-culture integer; anything else does nothing and
        // shows no error.
        if (!long.TryParse(item.Row.RefId, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var taskId) || taskId <= 0)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var task = await _portal.GetTaskAsync(taskId).ConfigureAwait(true);
            if (task is null)
            {
                ErrorMessage = "Couldn't open the task. It may have been deleted, or the portal is unreachable.";
                return;
            }

            OpenTaskRequested?.Invoke(this, task);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
