/*
 * Hosts the signed-in shell. The constructor copies the page list and user name, subscribes to
 * network and auth changes, selects the first page and starts a badge refresh without waiting for
 * it. Each change of page cancels the previous page's load token and starts the new page's
 * OnNavigatedToAsync, so only the latest navigation stays live. When the auth state turns signed
 * out, both handlers are detached and SignedOut is posted to the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Services;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// The shell: the registered pages in a navigation list, the page shown, the time clock, the
/// unread badge, the offline notice and sign-out.
/// </summary>
public sealed partial class MainWindowViewModel : ViewModelBase
{
    private readonly IAuthService _authService;
    private readonly AuthState _auth;
    /// <summary>
    /// Token source of the page load in progress; replaced on every navigation.
    /// </summary>
    private CancellationTokenSource? _navigation;

    [ObservableProperty] private PageViewModel? _selectedPage;
    [ObservableProperty] private bool _isOffline = !NetworkStatus.IsOnline;

    public MainWindowViewModel(IEnumerable<PageViewModel> pages, IAuthService authService, AuthState auth,
        NotificationBadgeService badge, TimeClockWidgetViewModel timeClock)
    {
        _authService = authService;
        _auth = auth;
        TimeClock = timeClock;
        Pages = pages.ToList();
        Badge = badge;
        // With no user, both names are null and the text is a single space, which Trim turns into
        // an empty string.
        UserName = $"{auth.User?.StrFirstName} {auth.User?.StrLastName}".Trim();
        NetworkStatus.Changed += OnNetworkChanged;
        auth.Changed += OnAuthChanged;
        // Setting this runs OnSelectedPageChanged, so the first page starts loading from the
        // constructor.
        SelectedPage = Pages.FirstOrDefault();
        // Not awaited; the constructor returns before the unread count arrives.
        _ = Badge.RefreshAsync();
    }

    public IReadOnlyList<PageViewModel> Pages { get; }

    public NotificationBadgeService Badge { get; }

    public TimeClockWidgetViewModel TimeClock { get; }

    public string UserName { get; }

    public event EventHandler? SignedOut;

    partial void OnSelectedPageChanged(PageViewModel? value)
    {
        _navigation?.Cancel();
        if (value is null) return;
        _navigation = new CancellationTokenSource();
        _ = NavigateToAsync(value, _navigation.Token);
    }

    /// <summary>
    /// Cancellation happens whenever the user moves on and is swallowed. Other failures are
    /// reported under a key such as "Navigate.account" instead of thrown, because nothing awaits
    /// this task.
    /// </summary>
    private static async Task NavigateToAsync(PageViewModel page, CancellationToken ct)
    {
        try { await page.OnNavigatedToAsync(ct); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { ErrorReporter.Capture("Navigate." + page.NavKey, ex); }
    }

    [RelayCommand]
    private Task SignOutAsync() => _authService.LogoutAsync();

    /// <summary>
    /// Any sign-out (this window's button or the Settings page's) ends this shell and raises
    /// SignedOut on the UI thread.
    /// </summary>
    private void OnAuthChanged(object? sender, EventArgs e)
    {
        // Changed also fires for sign-in, and only a signed-out state ends the shell.
        if (_auth.IsAuthenticated) return;
        _auth.Changed -= OnAuthChanged;
        // The static NetworkStatus event would otherwise keep a reference to this shell after it
        // closes.
        NetworkStatus.Changed -= OnNetworkChanged;
        _navigation?.Cancel();
        Avalonia.Threading.Dispatcher.UIThread.Post(() => SignedOut?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    /// IsOffline is bound to the view, so it is set through the UI dispatcher.
    /// </summary>
    private void OnNetworkChanged(object? sender, EventArgs e) =>
        Avalonia.Threading.Dispatcher.UIThread.Post(() => IsOffline = !NetworkStatus.IsOnline);
}
