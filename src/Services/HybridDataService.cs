namespace RenraTor.Desktop.Services;

/// <summary>
/// Loads a list for a page. With offline hybrid mode on, cached rows are delivered first and the
/// fresh rows after them, and fresh rows are cached. When the Portal can't be reached, cached rows
/// are all there is.
/// </summary>
public sealed class HybridDataService
{
    private readonly ResponseCache _cache;
    private readonly AppSettings _settings;

    public HybridDataService(ResponseCache cache, AppSettings settings)
    {
        _cache = cache;
        _settings = settings;
    }

    public async Task LoadListAsync<T>(
        string cacheKey,
        Func<CancellationToken, Task<IReadOnlyList<T>>> fetch,
        Action<IReadOnlyList<T>, bool> apply,
        CancellationToken ct)
    {
        List<T>? cached = null;
        if (_settings.EnableOfflineHybridMode || !NetworkStatus.IsOnline)
        {
            cached = await _cache.GetListAsync<T>(cacheKey, ct).ConfigureAwait(true);
            if (cached is not null) apply(cached, true);
        }

        IReadOnlyList<T> fresh;
        try
        {
            fresh = await fetch(ct).ConfigureAwait(true);
        }
        catch (HttpRequestException ex) when (ex.StatusCode is null)
        {
            // No answer at all: the Portal is out of reach.
            NetworkStatus.ReportPortalReachable(false);
            if (cached is not null) return;
            cached = await _cache.GetListAsync<T>(cacheKey, ct).ConfigureAwait(true);
            if (cached is null) throw;
            apply(cached, true);
            return;
        }
        catch (HttpRequestException)
        {
            // An error answer still means the Portal was reached.
            NetworkStatus.ReportPortalReachable(true);
            throw;
        }

        NetworkStatus.ReportPortalReachable(true);
        apply(fresh, false);
        if (_settings.EnableOfflineHybridMode)
            await _cache.SetListAsync(cacheKey, fresh.ToList(), ct).ConfigureAwait(true);
    }
}
