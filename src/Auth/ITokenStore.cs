/*
 * Persists the saved login session: load asynchronously or synchronously, save, or clear.
 */
namespace RenraTor.Desktop.Auth;

public interface ITokenStore
{
    Task<StoredSession> LoadAsync(CancellationToken ct = default);
    StoredSession LoadSync();
    Task SaveAsync(StoredSession session, CancellationToken ct = default);
    Task ClearAsync(CancellationToken ct = default);
}
