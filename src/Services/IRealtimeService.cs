/*
 * Keeps a live connection per LoginToken, exposing status text and online users, each with a
 * change event.
 */
using System.Collections.ObjectModel;
using RenraTor.Desktop.Models;

namespace RenraTor.Desktop.Services;

public interface IRealtimeService
{
    string Status { get; }
    ObservableCollection<RealtimeUser> OnlineUsers { get; }
    event EventHandler<string> StatusChanged;
    event EventHandler OnlineUsersChanged;
    Task ConnectAsync(LoginToken user, CancellationToken ct = default);
    Task DisconnectAsync();
}
