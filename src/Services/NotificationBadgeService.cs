/*
 * Holds the unread-notification count for the shell's badge. HasUnread is raised together with
 * UnreadCount. RefreshAsync reloads the count from the Portal, and Adjust moves it locally without
 * a call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;

namespace RenraTor.Desktop.Services;

/// <summary>
/// The unread-notification count the shell shows beside Notifications.
/// </summary>
public sealed partial class NotificationBadgeService : ObservableObject
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUnread))]
    private int _unreadCount;

    public NotificationBadgeService(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    public bool HasUnread => UnreadCount > 0;

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        // Signed out means no badge, so the count drops to zero without asking the Portal.
        if (!_auth.IsAuthenticated) { UnreadCount = 0; return; }
        // Only HttpRequestException is swallowed here; any other exception, cancellation included,
        // reaches the caller.
        try { UnreadCount = await _portal.GetUnreadNotificationCountAsync(ct).ConfigureAwait(true); }
        catch (HttpRequestException) { /* the badge keeps its last count while offline */ }
    }

    /// <summary>
    /// The count is clamped at zero: with 2 unread, Adjust(-5) gives 0, not -3.
    /// </summary>
    public void Adjust(int delta) => UnreadCount = Math.Max(0, UnreadCount + delta);
}
